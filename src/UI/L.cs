/*
 * Translates English UI strings into Hebrew on demand, and can map a translated string back to its
 * English key. A call to T first tries an exact, case-sensitive lookup in the Exact table. Only on
 * a miss does it pass the text through every regex rule, in the order the static constructor
 * registered them, with each rule rewriting the output of the one before. The tables and rules are
 * built once, when the class is first touched, and never change afterwards, so the Hebrew switch
 * is the only state that changes at run time. English answers only for strings that came from the
 * Exact table, because Reverse is built from that table alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace VELNENEX.WinWizard.UI
{
    /// <summary>
    /// Runtime English→Hebrew translation for the UI.
    ///
    /// While <see cref="Hebrew"/> is on, <see cref="T"/> translates text. Phrases with variable numbers
    /// are matched by _regex rules_ (compiled once), so a sentence like "2 disks healthy, 1 need action"
    /// is translated without listing every combination. Anything that is not covered is returned unchanged.
    /// </summary>
    public static class L
    {
        /// <summary>
        /// Process-wide switch that T reads on every call. It starts false, so T hands back its
        /// input until something sets it. Flipping it affects only strings translated afterwards;
        /// this class does not touch text that is already on screen. English is the way to turn a
        /// Hebrew string from the table back into its key.
        /// </summary>
        public static bool Hebrew { get; set; }

        /// <summary>Translate text. No-op in English mode.</summary>
        public static string T(string en)
        {
            // Null and empty strings come back as they were (null stays null). In English mode
            // nothing is looked up at all, so the tables and rules cost nothing while the switch
            // is off.
            if (!Hebrew || string.IsNullOrEmpty(en)) return en;
            // The lookup is ordinal, so case, spacing and line breaks must match exactly; that is
            // why keys such as "  in use  ·  " keep their padding and the dialog texts keep their
            // "\n\n". An exact hit is returned at once and never passes through the rules.
            if (Exact.TryGetValue(en, out var hit)) return hit;
            // The loop below works on this copy, so the caller's argument is never changed;
            // strings are immutable in any case.
            var s = en;
            // Each rule runs on the result of all earlier rules, and Regex.Replace rewrites every
            // non-overlapping match, not only the first. This chaining makes registration order
            // significant: once a rule has turned part of the text into Hebrew, a later rule that
            // is anchored with ^ or $ on English words can no longer match that part. Example: "2
            // need action · 1 warning(s)" passes the "need action" rule and then the "warning(s)"
            // rule, and ends as "2 דורשים טיפול · 1 אזהרות".
            foreach (var (rx, repl) in Rules) s = rx.Replace(s, repl);
            // Any part that no rule matched stays in English, so the result may be fully Hebrew,
            // mixed, or identical to the input.
            return s;
        }

        /// <summary>The original English text for a translated text; any other text is returned unchanged.</summary>
        public static string English(string text)
            => text != null && Reverse.TryGetValue(text, out var en) ? en : text;

        /// <summary>
        /// Overload for plain substitution templates. m.Result expands $1, $2 and so on from the
        /// match, which gives the same output as passing the template to Regex.Replace directly,
        /// and it lets both overloads share one list of (Regex, MatchEvaluator) pairs.
        /// RegexOptions.Compiled pays the compile cost once, in the static constructor, in exchange
        /// for faster matching on every later T call.
        /// </summary>
        private static void R(string pattern, string replacement)
            => Rules.Add((new Regex(pattern, RegexOptions.Compiled), m => m.Result(replacement)));

        /// <summary>
        /// Overload for rules whose output needs code rather than a template, such as translating a
        /// captured group by calling T on it again, or choosing a word from a captured value. The
        /// evaluator runs only when T applies the rules, after static initialization has finished,
        /// so its calls back into T see the complete tables and rule list.
        /// </summary>
        private static void R(string pattern, Func<Match, string> eval)
            => Rules.Add((new Regex(pattern, RegexOptions.Compiled), new MatchEvaluator(eval)));

        /// <summary>
        /// Any value other than "today", in any letter case, gives the word for tomorrow. Both
        /// callers capture only today|tomorrow or Today|Tomorrow, so no third value reaches this
        /// method.
        /// </summary>
        private static string Day(string d) => d.Equals("today", StringComparison.OrdinalIgnoreCase) ? "היום" : "מחר";

        /// <summary>
        /// Fixed strings, compared ordinally. Static field initializers run top to bottom, so this
        /// table must stay declared above Reverse, which reads it while it is being built; below
        /// Reverse it would still be null at that moment and the type initializer would throw.
        /// Several keys share one Hebrew text, for example "Activated" and "Enabled" both give
        /// "מופעל". Reverse groups the entries by value before calling ToDictionary so that such
        /// shared texts do not become duplicate keys there.
        /// </summary>
        private static readonly Dictionary<string, string> Exact = new(StringComparer.Ordinal)
        {
            ["Admin"] = "מנהל",
            ["Run as admin"] = "הפעלה כמנהל",
            ["Workspace"] = "סביבת עבודה",
            ["Overview"] = "סקירה",
            ["Diagnostics"] = "אבחון",
            ["Maintenance"] = "תחזוקה",
            ["Deployment"] = "פריסה",
            ["Read-only diagnostics"] = "אבחון לקריאה בלבד",
            ["Every change asks first"] = "כל שינוי מבקש אישור",
            ["System overview"] = "סקירת מערכת",
            ["Windows upgrade status"] = "מצב שדרוג Windows",
            ["Windows repair & updates"] = "תיקון ועדכוני Windows",
            ["DISM /RestoreHealth · PSWindowsUpdate · confirmation before every action"] = "DISM /RestoreHealth · PSWindowsUpdate · אישור לפני כל פעולה",
            ["Minimize"] = "מזעור",
            ["Maximize"] = "הגדלה",
            ["Restore"] = "שחזור",
            ["Close"] = "סגירה",
            ["Dark"] = "כהה",
            ["Light"] = "בהיר",
            ["Dark mode"] = "מצב כהה",
            ["Light mode"] = "מצב בהיר",
            ["Dark mode enabled"] = "מצב כהה הופעל",
            ["Light mode enabled"] = "מצב בהיר הופעל",
            ["Memory (RAM)"] = "זיכרון (RAM)",
            ["Stability · last 30 days"] = "יציבות · 30 הימים האחרונים",
            ["Verdict"] = "תוצאה",
            ["Recommendation"] = "המלצה",
            ["Windows 11 checks"] = "בדיקות Windows 11",
            ["Running elevated – all checks available"] = "רץ כמנהל – כל הבדיקות זמינות",
            ["TPM readiness, DISM language check and machine-wide startup apps need administrator rights"] = "מוכנות TPM, בדיקת שפה ב-DISM ותוכנות הפעלה לכל המשתמשים דורשות הרשאות מנהל",
            ["Rescan"] = "סריקה מחדש",
            ["Export report"] = "שמירת דוח",
            ["Copy"] = "העתקה",
            ["Details"] = "פרטים",
            ["Scanning…"] = "סורק…",
            ["Reading local system information…"] = "קורא את פרטי המערכת…",
            ["Installed"] = "מותקן",
            ["Latest"] = "עדכני",
            ["Language"] = "שפה",
            ["Uptime"] = "זמן פעילות",
            ["Unknown"] = "לא ידוע",
            ["Upgrade now"] = "שדרוג עכשיו",
            ["Download"] = "הורדה",
            ["Repair Windows"] = "תיקון Windows",
            ["Install all updates (PowerShell)"] = "התקנת כל העדכונים (PowerShell)",
            ["Copy PowerShell script (for RMM / remote)"] = "העתקת סקריפט PowerShell (ל-RMM / מרחוק)",
            ["Opens an administrator PowerShell window and runs DISM /Online /Cleanup-Image /RestoreHealth"] = "פותח חלון PowerShell כמנהל ומריץ DISM /Online /Cleanup-Image /RestoreHealth",
            ["Opens an administrator PowerShell window: PSWindowsUpdate → Get-WindowsUpdate -AcceptAll -Install -AutoReboot. Asks you to type YES first."] = "פותח חלון PowerShell כמנהל: PSWindowsUpdate → Get-WindowsUpdate -AcceptAll -Install -AutoReboot. מבקש להקליד YES לפני ההתחלה.",
            ["Opens an administrator PowerShell window: downloads the ISO, mounts it and runs setup.exe /auto upgrade, with a live % progress bar."] = "פותח חלון PowerShell כמנהל: מוריד את ה-ISO, מחבר אותו ומריץ setup.exe /auto upgrade, עם התקדמות באחוזים.",
            ["Opens an administrator PowerShell window: downloads Microsoft's Windows 11 Installation Assistant, checks its signature and upgrades in place (language kept), with a live % progress bar."] = "פותח חלון PowerShell כמנהל: מוריד את Installation Assistant של Microsoft, בודק את החתימה ומשדרג במקום (השפה נשמרת), עם התקדמות באחוזים.",
            ["With Fast Startup, 'Shut down' does not reset uptime – only 'Restart' does."] = "עם Fast Startup, 'כיבוי' לא מאפס את זמן הפעילות – רק 'הפעלה מחדש'.",
            ["Hide the buttons you do not use · right-click a button to hide it"] = "הסתרת כפתורים שלא בשימוש · קליק ימני על כפתור מסתיר אותו",
            ["Hardware"] = "חומרה",
            ["Score"] = "ציון",
            ["Win 11 checks"] = "בדיקות Win 11",
            ["All checks passed"] = "כל הבדיקות עברו",
            ["Unknown – verify with DISM"] = "לא ידוע – אמת עם DISM",
            ["No pending updates"] = "אין עדכונים ממתינים",
            ["Not checked yet"] = "עדיין לא נבדק",
            ["Windows upgrade & repair"] = "שדרוג ותיקון Windows",
            ["Upgrade, updates and repair · ISO in the original language"] = "שדרוג, עדכונים ותיקון · ISO בשפת ההתקנה המקורית",
            ["Setting up a new PC"] = "התקנת מחשב חדש",
            ["First setup, Office and apps"] = "הגדרה ראשונית, Office ואפליקציות",
            ["Maintaining an existing PC"] = "תחזוקה למחשב קיים",
            ["Health, speed, cleanup and restarts"] = "בריאות, מהירות, ניקוי והפעלות מחדש",
            ["  ·  click a value to copy it"] = "  ·  לחיצה על ערך מעתיקה אותו",
            ["Copy all"] = "העתקת הכל",
            ["Computer name"] = "שם מחשב",
            ["Internal IP"] = "IP פנימי",
            ["External IP"] = "IP חיצוני",
            ["MAC address"] = "כתובת MAC",
            ["Domain"] = "דומיין",
            ["Workgroup"] = "קבוצת עבודה",
            ["User"] = "משתמש",
            ["Local admin"] = "מנהל מקומי",
            ["No network"] = "אין רשת",
            ["Offline"] = "אין חיבור",
            ["Yes · running as admin"] = "כן · רץ כמנהל",
            ["Yes · not elevated"] = "כן · לא רץ כמנהל",
            ["No · standard user"] = "לא · משתמש רגיל",
            ["Member of Administrators – use 'Run as admin' for full checks"] = "חבר בקבוצת Administrators – השתמש ב'הפעלה כמנהל' לבדיקות מלאות",
            ["Computer details copied"] = "פרטי המחשב הועתקו",
            ["Clipboard is busy – try again"] = "הלוח תפוס – נסה שוב",
            ["Perpetual license"] = "רישיון קבוע",
            ["Support ended Oct 2025"] = "התמיכה הסתיימה באוקטובר 2025",
            ["Home subscriptions"] = "מנויים ביתיים",
            ["Checking…"] = "בודק…",
            ["Customize home screen"] = "התאמת מסך הבית",
            ["Show all buttons"] = "הצגת כל הכפתורים",
            ["Hide this button"] = "הסתרת הכפתור",
            ["New PC"] = "מחשב חדש",
            ["Keyboard · time · power · vendor app"] = "מקלדת · שעון · חשמל · אפליקציית יצרן",
            ["Hebrew keyboard & language · Jerusalem time · no sleep · printers · Smart App Control · vendor app"] = "מקלדת ושפה עברית · שעון ירושלים · בלי שינה · מדפסות · Smart App Control · אפליקציית יצרן",
            ["Health & security"] = "בריאות ואבטחה",
            ["Activation · antivirus · firewall · BitLocker · disks · battery · blue screens · crashes · drivers"] = "הפעלה · אנטי-וירוס · חומת אש · BitLocker · דיסקים · סוללה · מסכים כחולים · קריסות · דרייברים",
            ["Restart"] = "הפעלה מחדש",
            ["Uptime & schedule"] = "זמן פעילות ותזמון",
            ["Hardware & memory"] = "חומרה וזיכרון",
            ["Score · clean RAM"] = "ציון · ניקוי RAM",
            ["Startup apps"] = "תוכנות הפעלה",
            ["Faster boot, more memory"] = "עלייה מהירה, יותר זיכרון",
            ["Optimize"] = "אופטימיזציה",
            ["Remove junk apps & temp"] = "הסרת אפליקציות מיותרות וקבצים זמניים",
            ["Report · checks · recommendations"] = "דוח · בדיקות · המלצות",
            ["Apps"] = "אפליקציות",
            ["Back"] = "חזרה",
            ["First setup on a fresh Windows · every change asks first"] = "הגדרה ראשונית ל-Windows חדש · כל שינוי מבקש אישור",
            ["Security, disks, battery, crashes and drivers · read-only"] = "אבטחה, דיסקים, סוללה, קריסות ודרייברים · קריאה בלבד",
            ["Uptime and restart scheduling"] = "זמן פעילות ותזמון הפעלה מחדש",
            ["Clean RAM and see how well this PC runs Windows 11"] = "ניקוי RAM ובדיקה כמה טוב המחשב מריץ Windows 11",
            ["Turn off apps that slow down boot and use memory"] = "השבתת תוכנות שמאטות את העלייה וצורכות זיכרון",
            ["Free space and remove apps a work PC does not need"] = "פינוי מקום והסרת אפליקציות שמחשב עבודה לא צריך",
            ["Official Microsoft installer · pick language and bitness"] = "מתקין רשמי של Microsoft · בחירת שפה וביטים",
            ["Latest official installers · opens in your browser"] = "מתקינים רשמיים עדכניים · נפתח בדפדפן",
            ["Everything behind the verdict"] = "כל מה שעומד מאחורי התוצאה",
            ["Upgrade required"] = "נדרש שדרוג",
            ["Upgrade recommended"] = "מומלץ לשדרג",
            ["Updates available"] = "יש עדכונים זמינים",
            ["Windows is up to date"] = "Windows מעודכן",
            ["Update status unknown"] = "מצב העדכונים לא ידוע",
            ["Scan failed"] = "הסריקה נכשלה",
            ["Checking Microsoft…"] = "בודק מול Microsoft…",
            ["Contacting Microsoft Windows Release Health…"] = "מתחבר ל-Windows Release Health של Microsoft…",
            ["Open Microsoft download page"] = "פתיחת דף ההורדה של Microsoft",
            ["Open Microsoft download page (ARM64)"] = "פתיחת דף ההורדה של Microsoft (ARM64)",
            ["Download Windows 11 – English"] = "הורדת Windows 11 – אנגלית",
            ["Download Windows 11 – Hebrew"] = "הורדת Windows 11 – עברית",
            ["Open Windows Update"] = "פתיחת Windows Update",
            ["Nothing to do."] = "אין מה לעשות.",
            ["Install the latest cumulative update, then restart."] = "התקן את העדכון המצטבר האחרון ואז הפעל מחדש.",
            ["Check for updates directly on this device."] = "בדוק עדכונים ישירות במחשב הזה.",
            ["This is an ARM64 device – the x64 ISO links do not apply."] = "זה מחשב ARM64 – קישורי ה-ISO של x64 לא מתאימים.",
            ["Original language unknown – confirm with 'DISM /Online /Get-Intl' first."] = "שפת ההתקנה המקורית לא ידועה – אמת קודם עם 'DISM /Online /Get-Intl'.",
            ["Windows Server is outside the scope of this tool."] = "Windows Server מחוץ לתחום של הכלי הזה.",
            ["This computer has been on for"] = "המחשב פועל כבר",
            ["Restart now"] = "הפעלה מחדש עכשיו",
            ["Asks for confirmation first – unsaved work will be lost"] = "מבקש אישור קודם – עבודה שלא נשמרה תאבד",
            ["Restart at a time"] = "הפעלה מחדש בשעה מסוימת",
            ["Schedule"] = "תזמון",
            ["Cancel"] = "ביטול",
            ["Type the time: 20:30, 2030 or 8"] = "הקלד שעה: 20:30, 2030 או 8",
            ["Type the time, e.g. 20:30 · if it already passed today, it runs tomorrow"] = "הקלד שעה, למשל 20:30 · אם השעה כבר עברה היום, זה יקרה מחר",
            ["Not a valid time – use 24-hour format, e.g. 20:30"] = "שעה לא תקינה – השתמש בפורמט 24 שעות, למשל 20:30",
            ["MEMORY (RAM)"] = "זיכרון (RAM)",
            ["Clean memory"] = "ניקוי זיכרון",
            ["  in use  ·  "] = "  בשימוש  ·  ",
            ["Using the most memory"] = "צורכים הכי הרבה זיכרון",
            ["Frees memory held by running apps (nothing is closed) and, as admin, the standby cache. Windows reloads memory as apps need it."] = "משחרר זיכרון שמוחזק על ידי אפליקציות פתוחות (שום דבר לא נסגר) וכמנהל גם את ה-Standby cache. Windows טוען זיכרון מחדש לפי הצורך.",
            ["Cleaning memory…"] = "מנקה זיכרון…",
            ["not scanned"] = "לא נסרק",
            ["scanning…"] = "סורק…",
            ["Scan hardware again"] = "סריקת חומרה מחדש",
            ["Excellent"] = "מצוין",
            ["PC score"] = "ציון המחשב",
            ["Enter password"] = "הכנס סיסמה",
            ["The program is locked"] = "התוכנה נעולה",
            ["Open"] = "פתיחה",
            ["Wrong password · last try"] = "סיסמה שגויה · ניסיון אחרון",
            ["PC age"] = "גיל המחשב",
            ["Format date"] = "תאריך פירמוט",
            ["Last upgrade"] = "שדרוג אחרון",
            ["Hardware score – open details"] = "ציון חומרה – לפרטים",
            ["Created by Dana Levin · 050-0000000 · "] = "נוצר ע״י דנה לוין · 050-0000000 · לפרטים היכנסו לאתר שלנו ",
            ["Good"] = "טוב",
            ["Fair"] = "סביר",
            ["Weak"] = "חלש",
            ["Processor"] = "מעבד",
            ["Memory"] = "זיכרון",
            ["System disk"] = "דיסק מערכת",
            ["Free space"] = "מקום פנוי",
            ["Platform"] = "פלטפורמה",
            ["The processor is the bottleneck (fewer than 4 threads) - consider replacing the computer."] = "המעבד הוא צוואר הבקבוק (פחות מ-4 Threads) – כדאי לשקול החלפת מחשב.",
            ["Upgrade memory to 16 GB - Windows 11 with a browser and Office needs more than 8 GB."] = "שדרג זיכרון ל-16GB – Windows 11 עם דפדפן ו-Office צריך יותר מ-8GB.",
            ["16 GB of memory would noticeably improve multitasking."] = "16GB זיכרון ישפרו משמעותית עבודה עם כמה תוכנות במקביל.",
            ["Replace the HDD with an SSD - the single biggest speed improvement for this PC."] = "החלף את ה-HDD ב-SSD – השיפור הגדול ביותר במהירות למחשב הזה.",
            ["Enable UEFI, Secure Boot and TPM 2.0 in the BIOS where supported."] = "הפעל UEFI, Secure Boot ו-TPM 2.0 ב-BIOS אם נתמך.",
            ["Hardware is in great shape - no upgrade needed."] = "החומרה במצב מצוין – אין צורך בשדרוג.",
            ["Refresh"] = "רענון",
            ["Disable all"] = "השבתת הכל",
            ["Reading startup entries…"] = "קורא את תוכנות ההפעלה…",
            ["No startup apps found."] = "לא נמצאו תוכנות הפעלה.",
            ["Nothing starts with Windows"] = "שום דבר לא עולה עם Windows",
            ["Disabling only stops the app from starting with Windows – it stays installed. Re-enable any time here or in Task Manager."] = "ההשבתה רק מונעת מהאפליקציה לעלות עם Windows – היא נשארת מותקנת. אפשר להחזיר בכל עת כאן או דרך Task Manager.",
            ["Temporary files"] = "קבצים זמניים",
            ["Clean temp files"] = "ניקוי קבצים זמניים",
            ["Measuring…"] = "מודד…",
            ["Already clean"] = "כבר נקי",
            ["Temp files are clean"] = "הקבצים הזמניים נקיים",
            ["Cleaning…"] = "מנקה…",
            ["Preinstalled apps"] = "אפליקציות מותקנות מראש",
            ["Find unneeded apps"] = "חיפוש אפליקציות מיותרות",
            ["Games, ads and extras a work PC does not need"] = "משחקים, פרסומות ותוספות שמחשב עבודה לא צריך",
            ["Looking for preinstalled apps…"] = "מחפש אפליקציות מותקנות מראש…",
            ["No unneeded apps found – this PC is clean."] = "לא נמצאו אפליקציות מיותרות – המחשב נקי.",
            ["Remove selected"] = "הסרת המסומנים",
            ["Removing…"] = "מסיר…",
            ["Hebrew keyboard"] = "מקלדת עברית",
            ["Add Hebrew keyboard"] = "הוספת מקלדת עברית",
            ["Windows display language"] = "שפת התצוגה של Windows",
            ["Switch to Hebrew"] = "החלפה לעברית",
            ["Time zone & clock"] = "אזור זמן ושעון",
            ["Set Jerusalem & sync"] = "הגדרת ירושלים וסנכרון",
            ["Sleep & screen off"] = "שינה וכיבוי מסך",
            ["Never sleep when plugged in"] = "בלי שינה כשמחובר לחשמל",
            ["Printers (classic view)"] = "מדפסות (תצוגה קלאסית)",
            ["Open classic Printers"] = "פתיחת מדפסות",
            ["Simple window with all printers · adds a desktop shortcut"] = "חלון פשוט עם כל המדפסות · מוסיף קיצור דרך בשולחן העבודה",
            ["Settings"] = "הגדרות",
            ["Turn off"] = "כיבוי",
            ["Turn on"] = "הפעלה",
            ["Turning on…"] = "מפעיל…",
            ["Adding…"] = "מוסיף…",
            ["Updates for other Microsoft products"] = "עדכונים למוצרי Microsoft אחרים",
            ["Get the latest updates as soon as available"] = "קבלת העדכונים האחרונים מיד כשהם זמינים",
            ["This computer"] = "המחשב הזה",
            ["Detecting manufacturer…"] = "מזהה יצרן…",
            ["Drivers & support page"] = "דף דרייברים ותמיכה",
            ["Search Microsoft Store"] = "חיפוש ב-Microsoft Store",
            ["Installed · switch with Alt+Shift or Win+Space"] = "מותקנת · החלפה עם Alt+Shift או Win+Space",
            ["Not installed · adds Hebrew next to the current keyboard (display language stays the same)"] = "לא מותקנת · מוסיף עברית לצד המקלדת הנוכחית (שפת התצוגה לא משתנה)",
            ["Windows is already in Hebrew"] = "Windows כבר בעברית",
            ["Could not read the power plan"] = "לא ניתן לקרוא את תוכנית החשמל",
            ["On · Windows Update also updates Office and other Microsoft apps"] = "פועל · Windows Update מעדכן גם את Office ואפליקציות Microsoft אחרות",
            ["Off · Windows Update skips Office and other Microsoft apps"] = "כבוי · Windows Update לא מעדכן את Office ואפליקציות Microsoft אחרות",
            ["On · new features and fixes arrive as soon as they're released"] = "פועל · פיצ'רים ותיקונים מגיעים מיד כשהם יוצאים",
            ["Off · new features arrive later, in the regular rollout"] = "כבוי · פיצ'רים חדשים מגיעים מאוחר יותר, בהפצה הרגילה",
            ["Could not read the Windows Update setting"] = "לא ניתן לקרוא את הגדרת Windows Update",
            ["On – blocks unknown installers"] = "פועל – חוסם מתקינים לא מוכרים",
            ["Evaluation mode – may start blocking installers"] = "מצב הערכה – עלול להתחיל לחסום מתקינים",
            ["Off – installers are allowed"] = "כבוי – מתקינים מותרים",
            ["Not available on this PC"] = "לא זמין במחשב הזה",
            ["No official app listed for this manufacturer · search the Microsoft Store for it"] = "אין אפליקציה רשמית ליצרן הזה · חפש אותה ב-Microsoft Store",
            ["English"] = "אנגלית",
            ["Hebrew"] = "עברית",
            ["All languages"] = "כל השפות",
            ["32-bit"] = "32 ביט",
            ["64-bit"] = "64 ביט",
            ["WINDOWS 11 CHECKS"] = "בדיקות Windows 11",
            ["RECOMMENDATION"] = "המלצה",
            ["Windows 11 ISO:"] = "ISO של Windows 11:",
            ["Advanced: fix PortableOperatingSystem…"] = "מתקדם: תיקון PortableOperatingSystem…",
            ["Boot mode"] = "מצב אתחול",
            ["Enabled"] = "מופעל",
            ["Could not be determined"] = "לא ניתן לקבוע",
            ["Could not be checked"] = "לא ניתן לבדוק",
            ["Not detected"] = "לא זוהה",
            ["System drive size"] = "גודל כונן המערכת",
            ["Free space (system)"] = "מקום פנוי (מערכת)",
            ["System drive"] = "כונן מערכת",
            ["Partition style"] = "סגנון מחיצות",
            ["Not set"] = "לא מוגדר",
            ["Supported - currently disabled"] = "נתמך – כבוי כרגע",
            ["Unavailable in Legacy BIOS mode"] = "לא זמין במצב Legacy BIOS",
            ["Run as administrator."] = "הפעל כמנהל.",
            ["Value not defined - normal for internal installations."] = "הערך לא מוגדר – תקין בהתקנה על דיסק פנימי.",
            ["Windows 11 requires TPM 2.0."] = "Windows 11 דורש TPM 2.0.",
            ["Windows 11 requires 4 GB RAM."] = "Windows 11 דורש 4GB RAM.",
            ["Windows 11 requires 64 GB."] = "Windows 11 דורש 64GB.",
            ["Meets core / clock / 64-bit minimum. Microsoft's supported-CPU list is checked by Setup."] = "עומד במינימום ליבות / מהירות / 64 ביט. רשימת המעבדים הנתמכים נבדקת ב-Setup.",
            ["An in-place upgrade needs ~20-30 GB free, plus ~7-9 GB if the ISO is stored on the same drive."] = "שדרוג במקום צריך כ-20-30GB פנויים, ועוד כ-7-9GB אם ה-ISO שמור באותו כונן.",
            ["TPM readiness requires administrator rights."] = "בדיקת מוכנות TPM דורשת הרשאות מנהל.",
            ["Read-only checks – nothing is changed. 'Not checked' means Windows did not answer (or administrator rights are needed), never that something failed."] = "בדיקות לקריאה בלבד – שום דבר לא משתנה. 'לא נבדק' פירושו ש-Windows לא ענה (או שנדרשות הרשאות מנהל), אף פעם לא שמשהו נכשל.",
            ["Check again"] = "בדיקה חוזרת",
            ["Health checks"] = "בדיקות בריאות",
            ["Startup"] = "אתחול",
            ["Windows activation"] = "הפעלת Windows",
            ["Antivirus"] = "אנטי-וירוס",
            ["Firewall"] = "חומת אש",
            ["Disk health"] = "תקינות דיסקים",
            ["Battery"] = "סוללה",
            ["Pending restart"] = "הפעלה מחדש ממתינה",
            ["Not checked"] = "לא נבדק",
            ["Activated"] = "מופעל",
            ["Not activated"] = "לא מופעל",
            ["None registered"] = "לא רשום אף אחד",
            ["Turned off"] = "כבוי",
            ["On for all networks"] = "פועל בכל הרשתות",
            ["System drive encrypted"] = "כונן המערכת מוצפן",
            ["System drive not encrypted"] = "כונן המערכת לא מוצפן",
            ["Healthy"] = "תקין",
            ["Present"] = "קיימת",
            ["Restart required"] = "נדרשת הפעלה מחדש",
            ["Recommended"] = "מומלץ",
            ["None"] = "אין",
            ["The licensing service did not answer."] = "שירות הרישוי לא ענה.",
            ["Activate Windows with a valid product key or digital license."] = "הפעל את Windows עם מפתח מוצר או רישיון דיגיטלי תקף.",
            ["Windows is in a grace or notification period - activate it soon."] = "Windows בתקופת חסד – כדאי להפעיל בקרוב.",
            ["Windows Security Center is not available (e.g. Windows Server)."] = "Windows Security Center לא זמין (למשל ב-Windows Server).",
            ["No active real-time protection. Turn on Microsoft Defender or the installed antivirus."] = "אין הגנה בזמן אמת. הפעל את Microsoft Defender או את האנטי-וירוס המותקן.",
            ["Virus definitions are out of date - run an update."] = "הגדרות הווירוסים לא מעודכנות – הרץ עדכון.",
            ["Real-time protection on, definitions up to date."] = "הגנה בזמן אמת פועלת, ההגדרות מעודכנות.",
            ["A third-party firewall may handle this. Otherwise turn Windows Firewall back on."] = "ייתכן שחומת אש של צד שלישי מטפלת בזה. אחרת – הפעל מחדש את חומת האש של Windows.",
            ["Suspend BitLocker before a BIOS update or Windows upgrade."] = "השהה את BitLocker לפני עדכון BIOS או שדרוג Windows.",
            ["A laptop can be lost or stolen - consider turning on device encryption / BitLocker."] = "מחשב נייד יכול ללכת לאיבוד או להיגנב – כדאי להפעיל הצפנה / BitLocker.",
            ["Optional on a desktop that stays in the office."] = "אופציונלי במחשב נייח שנשאר במשרד.",
            ["BitLocker is not available on this edition."] = "BitLocker לא זמין במהדורה הזו.",
            ["Needs administrator rights."] = "דורש הרשאות מנהל.",
            ["Back up the data NOW and replace the disk."] = "גבה את המידע עכשיו והחלף את הדיסק.",
            ["The disk reports problems. Back up the data and plan a replacement."] = "הדיסק מדווח על בעיות. גבה את המידע ותכנן החלפה.",
            ["Wear level not reported by this device."] = "המחשב לא מדווח על רמת הבלאי.",
            ["The battery is worn out - recommend a replacement."] = "הסוללה שחוקה – מומלץ להחליף.",
            ["Noticeable wear - shorter battery life."] = "בלאי מורגש – זמן סוללה קצר יותר.",
            ["Activation settings"] = "הגדרות הפעלה",
            ["Firewall settings"] = "הגדרות חומת אש",
            ["Encryption settings"] = "הגדרות הצפנה",
            ["Restart…"] = "הפעלה מחדש…",
            ["Schedule restart"] = "תזמון הפעלה מחדש",
            ["Device Manager"] = "מנהל ההתקנים",
            ["Optional updates"] = "עדכונים אופציונליים",
            ["STABILITY · LAST 30 DAYS"] = "יציבות · 30 הימים האחרונים",
            ["Reading event logs and drivers…"] = "קורא יומני אירועים ודרייברים…",
            ["Recent blue screens and unexpected shutdowns"] = "מסכים כחולים וכיבויים לא צפויים אחרונים",
            ["Windows' own day-by-day crash history (perfmon /rel)"] = "היסטוריית הקריסות של Windows לפי ימים (perfmon /rel)",
            ["Blue screens"] = "מסכים כחולים",
            ["Unexpected shutdowns"] = "כיבויים לא צפויים",
            ["App crashes"] = "קריסות אפליקציות",
            ["Device problems"] = "בעיות בהתקנים",
            ["Old drivers"] = "דרייברים ישנים",
            ["Blue screen"] = "מסך כחול",
            ["Unexpected shutdown"] = "כיבוי לא צפוי",
            ["App crash"] = "קריסת אפליקציה",
            ["Power loss, hard reset or freeze"] = "הפסקת חשמל, כיבוי בכוח או תקיעה",
            ["The event log could not be read."] = "לא ניתן לקרוא את יומן האירועים.",
            ["All devices working"] = "כל ההתקנים תקינים",
            ["Key drivers are recent"] = "הדרייברים החשובים עדכניים",
            ["Graphics, network, storage, audio, Bluetooth and chipset."] = "גרפיקה, רשת, אחסון, שמע, Bluetooth וצ'יפסט.",
            ["Power loss, holding the power button, or a freeze. If it repeats: check the power supply / battery, overheating and the BIOS."] = "הפסקת חשמל, לחיצה ארוכה על כפתור ההפעלה או תקיעה. אם זה חוזר: בדוק ספק כוח / סוללה, התחממות ו-BIOS.",
            ["A driver is missing (code 28). Install it from the manufacturer's support page or Windows Update › Optional updates."] = "חסר דרייבר (קוד 28). התקן אותו מאתר התמיכה של היצרן או מ-Windows Update › עדכונים אופציונליים.",
            ["Open Device Manager for the error code and reinstall the driver."] = "פתח את מנהל ההתקנים לראות את קוד השגיאה והתקן מחדש את הדרייבר.",
            ["There were blue screens - update these drivers from the manufacturer first."] = "היו מסכים כחולים – עדכן קודם את הדרייברים האלה מאתר היצרן.",
            ["Older than 3 years. Update them if there are problems."] = "בני יותר מ-3 שנים. עדכן אותם אם יש בעיות.",
            ["Open Reliability Monitor for the faulting driver, and check for driver and BIOS updates."] = "פתח את Reliability Monitor לזיהוי הדרייבר התקול, ובדוק עדכוני דרייברים ו-BIOS.",
            ["Restart this computer now?\n\nAny unsaved work will be lost."] = "להפעיל מחדש את המחשב עכשיו?\n\nעבודה שלא נשמרה תאבד.",
            ["Delete temporary files older than one day?\n\nFiles in use are skipped automatically."] = "למחוק קבצים זמניים בני יותר מיום?\n\nקבצים בשימוש מדולגים אוטומטית.",
            ["Clean, update and speed up this PC"] = "ניקוי, עדכון והאצה של המחשב",
            ["Deep clean"] = "ניקוי עמוק",
            ["Clean selected"] = "ניקוי הנבחרים",
            ["Temporary files"] = "קבצים זמניים",
            ["Recycle Bin"] = "סל המיחזור",
            ["Browser cache (Chrome, Edge, Firefox)"] = "מטמון דפדפנים (Chrome, Edge, Firefox)",
            ["Graphics shader cache"] = "מטמון גרפיקה (Shaders)",
            ["Crash dumps & error reports"] = "קבצי קריסה ודוחות שגיאה",
            ["Windows Update downloads"] = "הורדות Windows Update",
            ["Delivery Optimization cache"] = "מטמון אופטימיזציית מסירה",
            ["Clean"] = "נקי",
            ["Already clean"] = "כבר נקי",
            ["Clean the selected items?\n\nOnly caches and leftovers are removed – no documents, passwords or browsing history. Files in use are skipped automatically."] = "לנקות את הפריטים שנבחרו?\n\nנמחקים רק מטמונים ושאריות – לא מסמכים, סיסמאות או היסטוריית גלישה. קבצים בשימוש מדולגים אוטומטית.",
            ["Performance boost"] = "האצת ביצועים",
            ["Boost now"] = "האץ עכשיו",
            ["All 5 speed tweaks are on"] = "כל 5 שיפורי המהירות פעילים",
            ["Applying…"] = "מחיל…",
            ["Boost this PC's performance?\n\n• High performance power plan\n• Faster visual effects (no animations / transparency)\n• No ads & suggestions in Windows\n• Game Mode on\n• No startup delay for apps\n\nAll changes can be reverted in Windows Settings."] = "להאיץ את ביצועי המחשב?\n\n• תוכנית צריכת חשמל: ביצועים גבוהים\n• אפקטים חזותיים מהירים (בלי אנימציות ושקיפות)\n• בלי פרסומות והצעות ב-Windows\n• מצב משחק פעיל\n• בלי השהיה בהפעלת תוכנות\n\nאפשר להחזיר כל שינוי בהגדרות Windows.",
            ["Software updates"] = "עדכוני תוכנות",
            ["Check for updates"] = "בדיקת עדכונים",
            ["Find and update outdated apps in one place (winget)"] = "איתור ועדכון של תוכנות ישנות במקום אחד (winget)",
            ["Checking installed apps for updates…"] = "בודק עדכונים לתוכנות המותקנות…",
            ["All apps are up to date"] = "כל התוכנות מעודכנות",
            ["Update the selected apps?"] = "לעדכן את התוכנות שנבחרו?",
            ["Updating"] = "מעדכן",
            ["Installing"] = "מתקין",
            ["Update finished"] = "העדכון הסתיים",
            ["Updated: "] = "עודכנו: ",
            ["restart to finish"] = "נדרשת הפעלה מחדש לסיום",
            ["Driver updates"] = "עדכוני דרייברים",
            ["Search for drivers"] = "חיפוש דרייברים",
            ["Newer drivers from Microsoft Update for this PC's hardware"] = "דרייברים חדשים יותר מ-Microsoft Update לחומרה של המחשב",
            ["Searching Microsoft Update for drivers… (up to a few minutes)"] = "מחפש דרייברים ב-Microsoft Update… (עד כמה דקות)",
            ["All drivers are up to date"] = "כל הדרייברים מעודכנים",
            ["Install the selected drivers from Microsoft Update?"] = "להתקין את הדרייברים שנבחרו מ-Microsoft Update?",
            ["A restart may be needed afterwards."] = "ייתכן שתידרש הפעלה מחדש בסוף.",
            ["Drivers finished"] = "התקנת הדרייברים הסתיימה",
            ["Install kit"] = "קיט התקנה",
            ["Pick who the PC is for · installs the right apps in one go"] = "בחר למי המחשב · מתקין את התוכנות המתאימות בבת אחת",
            ["Gaming kit (kids)"] = "קיט גיימינג (ילדים)",
            ["Steam · Epic Games · neon wallpaper · dark mode"] = "Steam · Epic Games · רקע ניאון · מצב כהה",
            ["Office kit"] = "קיט משרד",
            ["Chrome · Zoom · desktop shortcuts for Word, Excel, PowerPoint, Outlook"] = "Chrome · Zoom · קיצורי דרך בשולחן העבודה ל-Word, Excel, PowerPoint, Outlook",
            ["Install the gaming kit?\n\n• Steam\n• Epic Games Launcher\n• Neon gaming wallpaper\n• Dark mode for Windows and apps\n\nApps install silently from the official sources (winget). This can take a few minutes."] = "להתקין את קיט הגיימינג?\n\n• Steam\n• Epic Games Launcher\n• רקע גיימינג בסגנון ניאון\n• מצב כהה ל-Windows ולאפליקציות\n\nהתוכנות מותקנות בשקט מהמקורות הרשמיים (winget). זה יכול לקחת כמה דקות.",
            ["Install the office kit?\n\n• Google Chrome\n• Zoom\n• Desktop shortcuts: Word, Excel, PowerPoint, Outlook, Chrome, Zoom\n\nApps install silently from the official sources (winget). This can take a few minutes."] = "להתקין את קיט המשרד?\n\n• Google Chrome\n• Zoom\n• קיצורי דרך בשולחן העבודה: Word, Excel, PowerPoint, Outlook, Chrome, Zoom\n\nהתוכנות מותקנות בשקט מהמקורות הרשמיים (winget). זה יכול לקחת כמה דקות.",
            ["Setting the wallpaper…"] = "מגדיר רקע…",
            ["Waiting for administrator approval…"] = "ממתין לאישור מנהל…",
            ["winget (App Installer) is missing – update 'App Installer' from the Microsoft Store, then try again"] = "חסר winget (App Installer) – עדכן את 'App Installer' מה-Microsoft Store ונסה שוב",
            ["Installed: "] = "הותקנו: ",
            ["Failed: "] = "נכשלו: ",
            ["Shortcuts: "] = "קיצורי דרך: ",
            ["Office is not installed – install it from the Office page"] = "Office לא מותקן – התקן אותו מדף Office",
            ["Kit done"] = "הקיט הסתיים",
            ["Wallpaper and dark mode set"] = "הרקע והמצב הכהה הוגדרו",
            ["Could not set the wallpaper"] = "לא ניתן היה להגדיר רקע",
            ["Install kit finished"] = "קיט ההתקנה הסתיים",
            ["Desktop shortcuts"] = "קיצורי דרך בשולחן העבודה",
            ["Toolbox"] = "ארגז כלים",
            ["Quick fixes · Windows key · Wi-Fi"] = "תיקונים מהירים · מפתח Windows · Wi-Fi",
            ["Fix internet · clear stuck printing · repair Windows Update · restart taskbar · Windows key from BIOS · saved Wi-Fi passwords"] = "תיקון אינטרנט · ניקוי הדפסות תקועות · תיקון Windows Update · רענון שורת המשימות · מפתח Windows מה-BIOS · סיסמאות Wi-Fi שמורות",
            ["One-click fixes for common problems · keys and passwords stored on this PC"] = "תיקון בלחיצה לתקלות נפוצות · מפתחות וסיסמאות ששמורים במחשב",
            ["Quick fixes"] = "תיקונים מהירים",
            ["Fix internet"] = "תיקון אינטרנט",
            ["No internet / sites won't load"] = "אין אינטרנט / אתרים לא נטענים",
            ["Clears DNS and resets the network stack · restart afterwards"] = "מנקה DNS ומאפס את הגדרות הרשת · נדרשת הפעלה מחדש אחרי",
            ["Clear print queue"] = "ניקוי תור הדפסה",
            ["Printing is stuck"] = "ההדפסה תקועה",
            ["Deletes stuck print jobs and restarts the print service"] = "מוחק עבודות הדפסה תקועות ומפעיל מחדש את שירות ההדפסה",
            ["Reset Windows Update"] = "איפוס Windows Update",
            ["Windows Update is stuck or failing"] = "Windows Update תקוע או נכשל",
            ["Clears the update download cache · updates download again"] = "מנקה את מטמון ההורדות של העדכונים · העדכונים יורדו מחדש",
            ["Restart taskbar"] = "רענון שורת המשימות",
            ["Taskbar or Start menu frozen"] = "שורת המשימות או תפריט התחל תקועים",
            ["Restarts Windows Explorer · open folder windows will close"] = "מפעיל מחדש את סייר Windows · חלונות תיקיות פתוחים ייסגרו",
            ["Keys & passwords on this PC"] = "מפתחות וסיסמאות במחשב",
            ["Show key"] = "הצג מפתח",
            ["Windows product key"] = "מפתח מוצר של Windows",
            ["The original key stored in the BIOS · for a clean reinstall"] = "המפתח המקורי ששמור ב-BIOS · להתקנה נקייה מחדש",
            ["Copy all"] = "העתק הכל",
            ["Show passwords"] = "הצג סיסמאות",
            ["Saved Wi-Fi passwords"] = "סיסמאות Wi-Fi שמורות",
            ["Networks this PC connected to · handy when moving to a new PC"] = "רשתות שהמחשב התחבר אליהן · שימושי במעבר למחשב חדש",
            ["Every fix asks first and needs administrator rights. Keys and passwords are only shown on this screen – nothing is saved or sent."] = "כל תיקון מבקש אישור קודם ודורש הרשאות מנהל. מפתחות וסיסמאות מוצגים רק במסך הזה – שום דבר לא נשמר ולא נשלח.",
            ["Cancelled – administrator approval is needed"] = "בוטל – נדרש אישור מנהל",
            ["Reading…"] = "קורא…",
            ["Reset the network settings of this PC?\n\nClears the DNS cache and resets Winsock and TCP/IP to Windows defaults. Wi-Fi passwords and fixed IP settings on adapters are kept.\n\nA restart is needed afterwards."] = "לאפס את הגדרות הרשת של המחשב?\n\nמנקה את מטמון ה-DNS ומחזיר את Winsock ו-TCP/IP לברירת המחדל של Windows. סיסמאות Wi-Fi והגדרות IP קבועות בכרטיסי הרשת נשמרות.\n\nבסוף נדרשת הפעלה מחדש.",
            ["Resetting the network…"] = "מאפס את הרשת…",
            ["Network reset · restart the computer to finish"] = "הרשת אופסה · הפעל מחדש את המחשב כדי לסיים",
            ["Some network steps failed – try again after a restart"] = "חלק משלבי הרשת נכשלו – נסה שוב אחרי הפעלה מחדש",
            ["Delete all waiting print jobs and restart the print service?\n\nDocuments still in the queue will need to be printed again."] = "למחוק את כל עבודות ההדפסה הממתינות ולהפעיל מחדש את שירות ההדפסה?\n\nמסמכים שעדיין בתור יצטרכו להישלח להדפסה שוב.",
            ["Clearing the print queue…"] = "מנקה את תור ההדפסה…",
            ["Print queue cleared · print service restarted"] = "תור ההדפסה נוקה · שירות ההדפסה הופעל מחדש",
            ["Could not restart the print service – check Services › Print Spooler"] = "לא ניתן להפעיל מחדש את שירות ההדפסה – בדוק בשירותים › Print Spooler",
            ["Reset Windows Update?\n\nStops the update services, moves the download cache aside (SoftwareDistribution.old) and starts them again. Updates will download again and the update history list may look empty. Installed updates are not removed."] = "לאפס את Windows Update?\n\nעוצר את שירותי העדכון, מעביר הצידה את מטמון ההורדות (SoftwareDistribution.old) ומפעיל אותם מחדש. העדכונים יורדו שוב, ורשימת היסטוריית העדכונים עשויה להיראות ריקה. עדכונים שכבר הותקנו לא מוסרים.",
            ["Resetting Windows Update… this can take a minute"] = "מאפס את Windows Update… זה יכול לקחת דקה",
            ["Windows Update reset · open Windows Update and check again"] = "Windows Update אופס · פתח את Windows Update ובדוק שוב",
            ["Windows Update is busy – restart the computer and try again"] = "Windows Update עסוק – הפעל מחדש את המחשב ונסה שוב",
            ["Restart Windows Explorer (taskbar, Start and desktop)?\n\nOpen folder windows will close. Programs keep running."] = "להפעיל מחדש את סייר Windows (שורת המשימות, התחל ושולחן העבודה)?\n\nחלונות תיקיות פתוחים ייסגרו. התוכנות ממשיכות לרוץ.",
            ["Restarting Explorer…"] = "מפעיל מחדש את הסייר…",
            ["Explorer restarted"] = "הסייר הופעל מחדש",
            ["Could not restart Explorer – sign out and back in"] = "לא ניתן להפעיל מחדש את הסייר – התנתק והתחבר שוב",
            ["Original key in the BIOS"] = "מפתח מקורי ב-BIOS",
            ["No key in the BIOS · Windows uses a digital license (linked to the hardware or Microsoft account)"] = "אין מפתח ב-BIOS · Windows מופעל ברישיון דיגיטלי (מקושר לחומרה או לחשבון Microsoft)",
            ["Windows key copied"] = "מפתח Windows הועתק",
            ["(open network)"] = "(רשת פתוחה)",
            ["No saved Wi-Fi networks on this PC"] = "אין רשתות Wi-Fi שמורות במחשב",
            ["Wi-Fi networks and passwords copied"] = "רשתות וסיסמאות Wi-Fi הועתקו",
            ["\uE72B"] = "\uE72A",
            ["\uE76C"] = "\uE76B",
        };

        // Translated text → English; a text shared by several keys maps to the first of them
        private static readonly Dictionary<string, string> Reverse =
            Exact.GroupBy(p => p.Value).ToDictionary(g => g.Key, g => g.First().Key);

        /// <summary>
        /// Ordered (pattern, evaluator) pairs that T applies in list order. The initializer runs
        /// before the static constructor body, so the list already exists when R starts adding to
        /// it. Nothing removes or reorders entries afterwards.
        /// </summary>
        private static readonly List<(Regex Re, MatchEvaluator Eval)> Rules = new();

        /// <summary>
        /// Runs once, before the first access to any static member of L (setting Hebrew counts
        /// too), and builds every rule in the order T will apply them. Within each group, the more
        /// specific patterns are registered before the general ones that would otherwise take their
        /// text. A new rule has to be placed with that order in mind, because its position decides
        /// what text it sees.
        /// </summary>
        static L()
        {
            // ---------- system & update status strings ----------
            R("Insider build (\\d+) → upgrade to Windows 11 (\\S+)", "גרסת Insider $1 – יש לשדרג אל Windows 11 $2");
            // Registered before the generic "out of support" rule below. That rule allows only one
            // whitespace-free token before " is out of support", so it could not match "Windows 10
            // ..." in any case. Example: "Windows 10 is out of support → upgrade to Windows 11 X"
            // becomes "Windows 10 אינה נתמכת – יש לשדרג אל Windows 11 X".
            R("Windows 10 is out of support → upgrade to Windows 11 (\\S+)", "Windows 10 אינה נתמכת – יש לשדרג אל Windows 11 $1");
            // Anchored at both ends, with one whitespace-free token on each side, so it takes only
            // the complete form "A is out of support → upgrade to B" and outputs "A אינה נתמכת –
            // יש להתקין גרסה B".
            R("^(\\S+) is out of support → upgrade to (\\S+)$", "$1 אינה נתמכת – יש להתקין גרסה $2");
            // Unanchored, so it also rewrites this phrase inside a longer sentence, leaving any
            // text before the first token as it was. "A → B available" becomes "שדרוג זמין: A →
            // B".
            R("(\\S+) → (\\S+) available", "שדרוג זמין: $1 → $2");
            // Plain phrase with no groups; it is replaced wherever it appears, including inside a
            // longer status line.
            R("latest cumulative update missing", "חסר העדכון המצטבר האחרון");
            // "3 security update(s) pending" becomes "3 עדכוני אבטחה ממתינים". The parentheses are
            // escaped because "(s)" is literal text, not a group.
            R("(\\d+) security update\\(s\\) pending", "$1 עדכוני אבטחה ממתינים");
            // Anchored, so the version token must be the only thing between "Windows 11 " and " ·
            // fully updated"; any other wording is left to later rules.
            R("^Windows 11 (\\S+) · fully updated$", "Windows 11 $1 · מעודכן לגמרי");
            // Replaces the whole sentence and keeps the three captured tokens in the same order.
            // The escaped dots and parentheses are literal punctuation of the English sentence.
            R("A newer feature version is available: Windows 11 (\\S+) \\(build (\\S+)\\)\\. Installed: (\\S+)\\.", "גרסת Feature חדשה זמינה: Windows 11 $1 (Build $2). מותקנת: $3.");
            // The third group is lazy, so it stops at the first ", " inside the parentheses and
            // can hold a value that has spaces, while the fourth group takes a single token.
            // Example: "Latest cumulative update for A is B (C D, E); installed F." becomes
            // "העדכון המצטבר האחרון ל-A הוא B (C D, E); מותקן F.".
            R("Latest cumulative update for (\\S+) is (\\S+) \\((.+?), (\\S+)\\); installed (\\S+)\\.", "העדכון המצטבר האחרון ל-$1 הוא $2 ($3, $4); מותקן $5.");
            // Only the count is captured; the rest of the English is fixed text that must match
            // word for word.
            R("Windows Update reports (\\d+) pending security / cumulative update\\(s\\)\\.", "Windows Update מדווח על $1 עדכוני אבטחה / מצטברים ממתינים.");
            // The last group is greedy up to the final ")." so it can hold text with spaces.
            R("Windows 11 (\\S+) build (\\S+) matches the latest release published by Microsoft \\((.+)\\)\\.", "Windows 11 $1 Build $2 תואם לגרסה האחרונה שפרסמה Microsoft ($3).");
            // One long fixed sentence with a single captured build token. "\\+" and "\\." stand
            // for literal plus signs and dots.
            R("Build (\\S+) is a Windows Insider / pre-release build, not part of the stable release channel\\. Pre-release builds expire and commonly cause app, \\.NET runtime and shell \\(Explorer, Win\\+X\\) failures\\.", "Build $1 הוא גרסת Insider / טרום-הפצה ולא חלק מערוץ ההפצה היציב. גרסאות כאלה פגות ולעיתים קרובות גורמות לתקלות באפליקציות, ב-.NET וב-Explorer.");
            // The match starts mid-sentence at "(build", so this rule leaves whatever comes before
            // it in the string untouched; that part is translated only if another rule covers it.
            R("\\(build (\\S+)\\)\\. Windows 10 reached end of support on (\\S+) and no longer receives regular security updates\\.", "(Build $1). התמיכה ב-Windows 10 הסתיימה ב-$2 והוא לא מקבל יותר עדכוני אבטחה שוטפים.");
            // The lazy group ends the capture at the first ") is no longer listed", so the text
            // inside the parentheses is kept as written.
            R("Windows 11 build (\\d+) \\((.+?)\\) is no longer listed by Microsoft as a serviced version\\.", "Windows 11 Build $1 ($2) כבר לא מופיע אצל Microsoft כגרסה נתמכת.");
            // Lazy group for edition names that may contain spaces, ending at the first "
            // editions.".
            R("Windows 11 (\\S+) no longer receives security updates for (.+?) editions\\.", "Windows 11 $1 כבר לא מקבל עדכוני אבטחה למהדורות $2.");
            // Needs the trailing dot, so the form of these words with a following " · " is not
            // matched here; the anchored prefix rule further down handles that form.
            R("Unable to verify latest Windows release\\.", "לא ניתן לאמת את גרסת Windows האחרונה.");
            // Fixed sentence, translated wherever it occurs.
            R("No release data available\\.", "אין נתוני גרסאות.");
            // Both captures are single whitespace-free tokens and are copied back unchanged.
            R("Build (\\S+) matches data last verified on (\\S+)\\.", "Build $1 תואם לנתונים שאומתו לאחרונה ב-$2.");
            // Anchored at both ends. The "…" is a single ellipsis character, so three typed dots
            // would not match.
            R("^Comparing build (\\S+) with the latest release published by Microsoft…$", "משווה את Build $1 לגרסה האחרונה שפרסמה Microsoft…");
            // Only the leading words are replaced and the error detail after them stays as given.
            // Because ^ now points at Hebrew, only unanchored rules later in the list can still
            // change that detail.
            R("^Local scan failed: ", "הסריקה המקומית נכשלה: ");
            // Prefix rule like the one above; the text after " · " is left to other rules.
            R("^Verified with Microsoft · ", "אומת מול Microsoft · ");
            // The form without a trailing dot; the dotted full sentence is taken by the earlier
            // unanchored rule, so the two never compete for the same string.
            R("^Unable to verify latest Windows release · ", "לא ניתן לאמת את גרסת Windows האחרונה · ");
            // The language tag must be a single token; everything after " · " remains for other
            // rules.
            R("^Matches original language (\\S+) · ", "תואם לשפה המקורית $1 · ");

            // ---------- direct Microsoft ISO links ----------
            R("checking link…", "בודק קישור…");
            // Unanchored phrases for the link-check states, translated wherever they appear in a
            // longer label.
            R("direct Microsoft link verified", "הקישור הישיר של Microsoft אומת");
            // Fixed phrase; the en dash is a literal character and must match exactly.
            R("direct link expired – will open Microsoft's page", "הקישור הישיר פג – ייפתח דף Microsoft");
            // The parentheses are escaped, so "(offline)" must appear literally.
            R("link not verified \\(offline\\)", "הקישור לא אומת (אין חיבור)");
            // Only the prompt is replaced; the text after it stays as given.
            R("^Select language: ", "בחר שפה: ");
            // Works together with the unanchored status tags below. For example "English
            // (verified)" becomes "אנגלית (verified)" here and then "אנגלית (אומת)" when the
            // "(verified)" rule runs later.
            R("^English \\(", "אנגלית (");
            // Same prefix handling for the Hebrew option label.
            R("^Hebrew \\(", "עברית (");
            // The lazy group stops at the first ")", so the value inside is kept as written and
            // only the surrounding words change.
            R("\\(valid until (.+?)\\)", "(בתוקף עד $1)");
            // Fixed tag, replaced wherever it occurs in a label.
            R("\\(expired\\)", "(פג תוקף)");
            // Fixed tag, replaced wherever it occurs in a label.
            R("\\(verified\\)", "(אומת)");
            // Two lazy captures: the first runs to the first ". Put fresh links in '", and the
            // second is the quoted name, which is placed back inside quotes in the output.
            R("^Direct Microsoft links expire\\. Source: (.+?)\\. Put fresh links in '(.+?)' next to the EXE\\.$", "הקישורים הישירים של Microsoft פגים. מקור: $1. שים קישורים חדשים בקובץ '$2' ליד ה-EXE.");

            // ---------- main window status bar ----------
            R("^(.+) needs attention \\(\\+(\\d+) more\\)$", m => T(m.Groups[1].Value) + " דורש תשומת לב (+" + m.Groups[2].Value + " נוספים)");
            // Registered after the "(+N more)" variant just above. The $ anchor keeps this rule
            // off that form, because such a string does not end with "needs attention". The
            // evaluator translates the subject by calling T on it, so "Firewall needs attention"
            // becomes "חומת אש דורש תשומת לב" through the Exact table, while a subject that T
            // cannot translate stays in English.
            R("^(.+) needs attention$", m => T(m.Groups[1].Value) + " דורש תשומת לב");
            // Anchored, with a single token after "Scan completed " that is copied back as it is.
            R("^Scan completed (\\S+)$", "הסריקה הסתיימה $1");
            // Anchored at both ends; only digits are allowed before the percent sign.
            R("^Cleaning memory… (\\d+)%$", "מנקה זיכרון… $1%");
            // The item name is translated with a nested T call. For "Installing Steam… 40%",
            // T("Steam") finds nothing, so the output is "מתקין Steam… 40%".
            R("^Installing (.+)… (\\d+)%$", m => "מתקין " + T(m.Groups[1].Value) + "… " + m.Groups[2].Value + "%");
            // Prefix only; the reason that follows it stays as given.
            R("^The kit could not finish: ", "הקיט לא הסתיים: ");

            // ---------- uptime / memory / stability ----------
            R("^Cleaning… (\\d+)%$", "מנקה… $1%");
            // The size is one token followed by a KB, MB or GB unit, and the count may contain
            // thousands separators. "1.2 GB · 3,456 files" becomes "1.2 GB · 3,456 קבצים".
            R("^(\\S+ [KMG]B) · ([\\d,]+) files$", "$1 · $2 קבצים");
            // The $ anchor keeps this rule off the "(your profile only)" form, which the next rule
            // takes whole.
            R("^(\\S+ [KMG]B) can be freed$", "אפשר לפנות $1");
            // Matches only the full string with the profile note, so the Hebrew word order can
            // place the size first.
            R("^(\\S+ [KMG]B) can be freed \\(your profile only\\)$", "אפשר לפנות $1 (הפרופיל שלך בלבד)");
            // Both counts are captured. "3 of 5 speed tweaks on · …" becomes "3 מתוך 5 שיפורי
            // מהירות פעילים · …".
            R("^(\\d+) of (\\d+) speed tweaks on · power plan, visual effects, Windows ads, Game Mode, startup delay$", "$1 מתוך $2 שיפורי מהירות פעילים · צריכת חשמל, אפקטים, פרסומות, מצב משחק, השהיית הפעלה");
            // The total of 5 is part of the pattern, so only that total matches; the applied count
            // is captured.
            R("^Performance boost: (\\d+) of 5 applied · sign out to see every effect$", "האצת ביצועים: $1 מתוך 5 הוחלו · התנתק והתחבר כדי לראות את כל ההשפעה");
            // Anchored; the app count is the only variable part.
            R("^(\\d+) apps have updates · untick what you want to skip$", "ל-$1 תוכנות יש עדכונים · בטל סימון במה שלא צריך");
            // Anchored; "Update 2 selected" becomes "עדכון 2 נבחרות".
            R("^Update (\\d+) selected$", "עדכון $1 נבחרות");
            // Anchored; "Install 2 selected" becomes "התקנת 2 נבחרים".
            R("^Install (\\d+) selected$", "התקנת $1 נבחרים");
            // Anchored; the driver count is captured.
            R("^(\\d+) driver updates found$", "נמצאו $1 עדכוני דרייברים");
            // Prefix only; the error detail after the colon stays as given.
            R("^Could not search for drivers: ", "החיפוש נכשל: ");
            // Prefix only; the error detail after the colon stays as given.
            R("^Could not clean: ", "הניקוי נכשל: ");
            // The token after "v" is copied back unchanged; only "About" is translated.
            R("^v(\\S+) · About$", "v$1 · אודות");
            // Prefix only; the saved path after it is not changed.
            R("^Report saved: ", "הדוח נשמר: ");
            // Fixed, anchored sentence.
            R("^Report copied to clipboard$", "הדוח הועתק");
            // Prefix only; the copied value after it is kept as written.
            R("^Copied: ", "הועתק: ");
            // Requires a space after "Up", so strings starting with words such as "Update" are not
            // caught. The duration after it is kept as captured.
            R("^Up (.+)$", "פועל $1");
            // The time must be digits, a colon and digits: "Scheduled 20:30" becomes "מתוזמן
            // ל-20:30".
            R("^Scheduled (\\d+:\\d+)$", "מתוזמן ל-$1");
            // The text after "Since " is kept as captured.
            R("^Since (.+)$", "מאז $1");
            // Only the day count varies; the rest of the sentence must match exactly.
            R("^Running for (\\d+) days – a restart is recommended \\(pending updates, memory, drivers\\)\\.$",
                "פועל כבר $1 ימים – מומלץ להפעיל מחדש (עדכונים ממתינים, זיכרון, דרייברים).");
            // Day picks the Hebrew word from the captured "today" or "tomorrow". "Restart
            // scheduled tomorrow at 20:30 (in 5 h)" becomes "הפעלה מחדש מתוזמנת למחר בשעה 20:30
            // (בעוד 5 h)", and the duration stays as captured.
            R("^Restart scheduled (today|tomorrow) at (\\S+) \\(in (.+)\\)$", m => "הפעלה מחדש מתוזמנת ל" + Day(m.Groups[1].Value) + " בשעה " + m.Groups[2].Value + " (בעוד " + m.Groups[3].Value + ")");
            // The same idea for the capitalized form with a different layout. Day compares without
            // regard to case, so one helper serves both rules.
            R("^(Today|Tomorrow) at (\\S+) · in (.+)$", m => Day(m.Groups[1].Value) + " בשעה " + m.Groups[2].Value + " · בעוד " + m.Groups[3].Value);
            R("^Score (\\d+) · RAM (\\d+)% used$", "ציון $1 · RAM \u200F$2% בשימוש");
            // Shorter form of the same memory line, with the same right-to-left mark.
            R("^RAM (\\d+)% used$", "RAM \u200F$1% בשימוש");
            R("^([\\d.]+) of ([\\d.]+) GB · ([\\d.]+) GB free$", "$1 מתוך $2 GB · \u200F$3 GB פנויים");
            R("^Freed ([\\d.]+) GB · (\\d+)% → (\\d+)% in use · (\\d+) apps optimized", "שוחררו $1 GB · \u200F$2% → $3% בשימוש · $4 אפליקציות עברו אופטימיזציה");
            // Suffix-only rule, so it works on whatever the line before it produced.
            R(" · standby cache cleared$", " · ה-Standby cache נוקה");
            // Suffix-only rule for the non-administrator variant of the same tail.
            R(" · run as admin to also clear the standby cache$", " · הפעל כמנהל כדי לנקות גם את ה-Standby cache");
            // Anchored; both counts are copied back.
            R("^(\\d+) cores / (\\d+) threads$", "$1 ליבות / $2 Threads");
            // The total must be a whole number. The "· … GB free" form is taken earlier, and both
            // rules are anchored at both ends, so they never overlap.
            R("^([\\d.]+) of (\\d+) GB$", "$1 מתוך $2 GB");
            // Anchored full sentence; only the free amount varies.
            R("^Only ([\\d.]+) GB free on the system drive - feature updates need at least 20 GB\\.$", "רק $1 GB פנויים בכונן המערכת – עדכוני Feature צריכים לפחות 20GB.");
            // Anchored; both counts are captured.
            R("^(\\d+) of (\\d+) start with Windows$", "$1 מתוך $2 עולות עם Windows");
            // Anchored; both counts are captured.
            R("^(\\d+) of (\\d+) enabled$", "$1 מתוך $2 פעילות");
            // There is no $ anchor, so a trailing " (your profile only)" survives. "300 MB in
            // 1,204 files older than a day (your profile only)" becomes "300 MB · 1,204 קבצים בני
            // יותר מיום (your profile only)", and the next rule then turns the tail into "(רק
            // בפרופיל שלך)".
            R("^(.+) in ([\\d,]+) files older than a day", "$1 · $2 קבצים בני יותר מיום");
            // Suffix-only rule, so it applies after any earlier rule that left this ending in
            // place.
            R(" \\(your profile only\\)$", " (רק בפרופיל שלך)");
            // The amount before " to free" may contain spaces and is kept as captured.
            R("^(.+) to free$", "$1 לפינוי");
            // Anchored; only the found count varies.
            R("^(\\d+) found · games and ads are pre-selected, review the rest$", "נמצאו $1 · משחקים ופרסומות מסומנים מראש, עבור על השאר");
            // Anchored; "(s)" is literal text.
            R("^Remove (\\d+) selected app\\(s\\)$", "הסרת $1 אפליקציות מסומנות");
            // The current language name is kept as captured.
            R("^Now: (.+) · installs the Hebrew pack, then sign out$", "כעת: $1 · מתקין את חבילת העברית, ואז התנתקות");
            // Suffix rules, like this one and the clock rules after it, change only the ending, so
            // they combine with the Jerusalem prefix rule. "Jerusalem (Israel Standard Time) ·
            // clock is accurate" becomes "ירושלים (Israel Standard Time) · clock is accurate" and
            // then "ירושלים (Israel Standard Time) · השעון מדויק".
            R(" · checking the clock…$", " · בודק את השעון…");
            // Prefix only; the zone name inside the parentheses stays in Latin letters.
            R("^Jerusalem \\(Israel Standard Time\\)", "ירושלים (Israel Standard Time)");
            // Suffix-only rule; see the combined example above.
            R(" · clock is accurate$", " · השעון מדויק");
            // Suffix-only rule for the case where the time check could not complete.
            R(" · could not reach internet time$", " · אין גישה לשעון האינטרנט");
            // The greedy first group runs up to the last space before "ahead" or "behind", and the
            // evaluator picks the Hebrew verb from group 2. " · clock is 2 min ahead" becomes " ·
            // השעון מקדים ב-2 min".
            R(" · clock is (.+) (ahead|behind)$", m => " · השעון " + (m.Groups[2].Value == "ahead" ? "מקדים" : "מאחר") + " ב-" + m.Groups[1].Value);
            // There is no $ anchor, so a tail such as the battery note stays for later suffix
            // rules.
            R("^Plugged in: never sleeps, screen stays on", "בחשמל: אף פעם לא נכנס לשינה, המסך נשאר דולק");
            // Both groups are lazy, and group 3 keeps either " ·" or nothing. "Plugged in: sleep
            // 30 min · screen off 10 min · battery unchanged" gives "בחשמל: שינה 30 min · כיבוי
            // מסך 10 min · battery unchanged", and the next rule then translates " · battery
            // unchanged".
            R("^Plugged in: sleep (.+?) · screen off (.+?)( ·|$)", "בחשמל: שינה $1 · כיבוי מסך $2$3");
            // Suffix-only rule; it relies on the separator that group 3 above preserved.
            R(" · battery unchanged$", " · הסוללה לא שונתה");
            // The lazy group takes the manufacturer name up to " app for drivers"; there is no $
            // anchor, so any text after "warranty" stays.
            R("^Official (.+?) app for drivers, BIOS and warranty", "האפליקציה הרשמית של $1 לדרייברים, BIOS ואחריות");
            // The serial must be a single token at the end of the string.
            R(" · serial (\\S+)$", " · מספר סידורי $1");

            // ---------- OEM helper cards ----------
            R("^Get (.+)$", "התקנת $1");

            // ---------- Health ----------
            R("^All (\\d+) checks OK$", "כל $1 הבדיקות תקינות");
            // Anchored; "(s)" is literal, and the note count is captured.
            R("^No problems · (\\d+) note\\(s\\)$", "אין בעיות · $1 הערות");
            // Unanchored count phrases, so they translate inside combined summaries. "2 disks
            // healthy" alone goes through the anchored rule further down, while "2 need action · 1
            // warning(s)" is changed piece by piece by this rule and the next one.
            R("(\\d+) need action", "$1 דורשים טיפול");
            // Like the rule above it, this one is unanchored and treats "(s)" as literal text.
            R("(\\d+) warning\\(s\\)", "$1 אזהרות");
            // The list after "Off: " is kept as written.
            R("^Off: (.+)$", "כבוי: $1");
            // Anchored; only a string that is exactly this phrase matches.
            R("^(\\d+) disks healthy$", "$1 דיסקים תקינים");
            // Suffix rule for disk lines; the hyphen becomes an en dash in the Hebrew.
            R(" - failing$", " – כושל");
            // Suffix rule for disk lines; the hyphen becomes an en dash in the Hebrew.
            R(" - warning$", " – אזהרה");
            // The drive name must be one whitespace-free token.
            R("^(\\S+) is almost full - use Optimize to free space\\.$", "$1 כמעט מלא – השתמש באופטימיזציה כדי לפנות מקום.");
            // Anchored; the percentage is copied back with its sign.
            R("^(\\d+)% of original capacity$", "$1% מהקיבולת המקורית");
            // Prefix only. The items after it are translated by the two unanchored phrases below:
            // "Waiting for: Windows component servicing, files waiting to be replaced" becomes
            // "ממתין ל: עדכון רכיבי Windows, קבצים שממתינים להחלפה".
            R("^Waiting for: ", "ממתין ל: ");
            // Unanchored, so it is replaced inside the waiting list.
            R("Windows component servicing", "עדכון רכיבי Windows");
            // Unanchored, so it is replaced inside the waiting list.
            R("files waiting to be replaced", "קבצים שממתינים להחלפה");
            // Anchored; the day count is captured.
            R("^None in the last (\\d+) days$", "אין ב-$1 הימים האחרונים");
            // Registered before the next rule and ends with " · ", so for a count line that
            // continues after "last X" it translates only the head and leaves the tail. Once it
            // has run, "last" is gone and the next rule cannot match the same string.
            R("^(\\d+) · last (\\S+) · ", "$1 · אחרון $2 · ");
            // The value after "last " may contain spaces, because it is captured with .+ up to the
            // end.
            R("^(\\d+) · last (.+)$", "$1 · אחרון $2");
            R(" ×(\\d+)", " ×$1");
            // Anchored; "(es)" is literal, and both counts are captured.
            R("^(\\d+) crash\\(es\\) in the last (\\d+) days\\.$", "$1 קריסות ב-$2 הימים האחרונים.");
            // One fixed sentence with escaped dots and parentheses; nothing is captured.
            R("^A Windows service keeps crashing - usually a driver \\(e\\.g\\. camera for FrameServer\\)\\. Install Windows and driver updates; run Repair Windows if it continues\\.$", "שירות של Windows קורס שוב ושוב – בדרך כלל בגלל דרייבר (למשל מצלמה ב-FrameServer). התקן עדכוני Windows ודרייברים; הרץ תיקון Windows אם זה ממשיך.");
            // This sentence and the one below differ only in their endings, and both are anchored
            // at both ends, so the ending that is present decides which rule captures the
            // application name.
            R("^(.+) crashes repeatedly - run Office Quick Repair and check add-ins\\.$", "$1 קורס שוב ושוב – הרץ Quick Repair ל-Office ובדוק תוספים.");
            // General form for applications that do not get the Office advice.
            R("^(.+) crashes repeatedly - update or reinstall it\\.$", "$1 קורס שוב ושוב – עדכן או התקן אותו מחדש.");
            // Group 1 keeps either " ×" or nothing, so a repeat count stays after the inserted
            // word. "Spooler service ×3" becomes "Spooler (שירות) ×3".
            R(" service( ×|$)", " (שירות)$1");
            // Suffix-only rule: " +2 more" becomes " +2 נוספים".
            R(" \\+(\\d+) more$", " +$1 נוספים");
            // Prefix only; the summary that follows is left to the count rules above.
            R("^Health checks: ", "בדיקות בריאות: ");

            // ---------- Office / product key ----------
            R("^Present & ready - version (.+)$", "קיים ומוכן – גרסה $1");
            // Must stay above the next rule: "^Present - version (.+)$" would also match "Present
            // - version X, not ready" and put ", not ready" inside the version. Here, "Present -
            // version X, not ready" becomes "קיים – גרסה X, לא מוכן".
            R("^Present - version (.+), not ready$", "קיים – גרסה $1, לא מוכן");
            // General form, reached only when the "not ready" wording is absent.
            R("^Present - version (.+)$", "קיים – גרסה $1");
            // The try count is captured; the single remaining-try wording is an exact entry in the
            // table instead.
            R("^Wrong password · (\\d+) tries left$", "סיסמה שגויה · נותרו $1 ניסיונות");
            // The edition text after "Windows " is kept as captured.
            R("^Original key in the BIOS · Windows (.+)$", "מפתח מקורי ב-BIOS · Windows $1");
            // Only the final key fragment is captured; it must be a single token.
            R("^No key in the BIOS · digital license or volume key · installed key ends with (\\S+)$", "אין מפתח ב-BIOS · רישיון דיגיטלי או מפתח ארגוני · המפתח המותקן מסתיים ב-$1");
            // Anchored; the network count is captured.
            R("^(\\d+) saved networks$", "$1 רשתות שמורות");

            // ---------- months ----------
            R("^~<1 mo$", "פחות מחודש");
            // The "~1" forms are registered before the general numbered forms so that the singular
            // Hebrew wording is used; if the numbered rule ran first, "~1 mo" would become "כ-1
            // חודשים". Every rule in this group is anchored at both ends, so each string is
            // rewritten by at most one of them.
            R("^~1 mo$", "כחודש");
            // General month count, for example "~5 mo" becomes "כ-5 חודשים".
            R("^~(\\d+) mo$", "כ-$1 חודשים");
            // "yr" and "yrs" are different literal tokens, so this rule and the plural ones never
            // overlap.
            R("^~1 yr$", "כשנה");
            // Registered before the next rule, which would otherwise give "כשנה ו-1 חודשים".
            R("^~1 yr 1 mo$", "כשנה וחודש");
            // One year plus a month count of two or more.
            R("^~1 yr (\\d+) mo$", "כשנה ו-$1 חודשים");
            // Anchored, so a string with months after "yrs" is left to the two rules below.
            R("^~(\\d+) yrs$", "כ-$1 שנים");
            // Registered before the next rule, which would otherwise give "כ-3 שנים ו-1 חודשים"
            // for "~3 yrs 1 mo".
            R("^~(\\d+) yrs 1 mo$", "כ-$1 שנים וחודש");
            // General years-and-months form; "~3 yrs 4 mo" becomes "כ-3 שנים ו-4 חודשים".
            R("^~(\\d+) yrs (\\d+) mo$", "כ-$1 שנים ו-$2 חודשים");
        }
    }
}
