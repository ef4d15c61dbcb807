/*
 * Generates PowerShell script text for an elevated console: two in-place Windows 11 upgrade paths,
 * a DISM repair and a Windows Update run. Build and BuildAssistant both start from Header, which
 * adds the administrator and free-space checks and then the shared functions from
 * ProgressFunctions. After that they append a confirmation, a forced clean start, a guard process,
 * the download and a Setup launch that Watch-Setup then tracks. The shared functions read $dir, so
 * Header must define it before appending them. OpenAdminWindow runs any of these scripts in a
 * UAC-elevated window by passing them through Encode.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;

namespace VELNENEX.WinWizard.Services
{
    /// <summary>
    /// Builds the elevated, guided in-place upgrade scripts: a clean start that removes earlier
    /// upgrade leftovers, a progress display, a cancel watcher and a guard that cleans up when
    /// the window is closed.
    /// </summary>
    public static class UpgradeScript
    {
        /// <summary>Setup arguments shared by the direct-ISO upgrade (kept next to BuildAssistant).</summary>
        public const string SetupArguments = "/auto upgrade /eula accept /dynamicupdate enable /showoobe none";
        /// <summary>Microsoft's Installation Assistant download link.</summary>
        public const string AssistantUrl = "https://go.microsoft.com/fwlink/?linkid=2171764";
        /// <summary>Arguments for an unattended Installation Assistant upgrade.</summary>
        public const string AssistantArguments = "/QuietInstall /SkipEULA /Auto Upgrade /NoRestartUI";
        /// <summary>Microsoft's stated free-space prerequisite for the feature update.</summary>
        public const int MinFreeGb = 25;

        /// <summary>
        /// Shared script functions:
        /// - Wait-OrCancel / Watch-Setup check the keyboard while waiting, so Q (or a closed
        ///   window) cancels the upgrade.
        /// - $stop forces the cleanup, case by case (BITS, upgrader processes, their mounted
        ///   ISO images, the SetupProgress registry value, each working folder). Folders left behind
        ///   make the next run fail with "cannot create files".
        /// </summary>
        private const string ProgressFunctions = @"
function Show-Bar([int]$pct, [string]$text) {
  $pct = [Math]::Max(0, [Math]::Min(100, $pct)); $n = [int]($pct * 30 / 100)
  $line = '  [' + ('#' * $n) + ('.' * (30 - $n)) + '] ' + ('{0,3}' -f $pct) + '%  ' + $text
  $w = [Math]::Max(40, $Host.UI.RawUI.WindowSize.Width - 1)
  if ($line.Length -gt $w) { $line = $line.Substring(0, $w) }
  Write-Host -NoNewline (""`r"" + $line.PadRight($w)) -ForegroundColor Green
  $Host.UI.RawUI.WindowTitle = ""$pct% - VELNENEX Cloud & IT Services - Windows 11 upgrade""
}
function Get-File([string]$url, [string]$out, [string]$label) {
  # Windows PowerShell 5.1 may not offer TLS 1.2 by default, which Microsoft's download hosts require.
  [Net.ServicePointManager]::SecurityProtocol = [Net.ServicePointManager]::SecurityProtocol -bor [Net.SecurityProtocolType]::Tls12
  $req = [Net.HttpWebRequest]::Create($url); $req.UserAgent = 'Mozilla/5.0 (Windows NT 10.0; Win64; x64) VELNENEXWinWizard'
  $res = $req.GetResponse(); $total = $res.ContentLength; $in = $res.GetResponseStream(); $fs = [IO.File]::Create($out)
  $buf = New-Object byte[] 1048576; $done = 0; $last = [DateTime]::MinValue
  try {
    while (($r = $in.Read($buf, 0, $buf.Length)) -gt 0) {
      $fs.Write($buf, 0, $r); $done += $r
      if ($total -gt 0 -and ([DateTime]::Now - $last).TotalMilliseconds -gt 250) { $last = [DateTime]::Now; Show-Bar ([int](100 * $done / $total)) ('{0}  {1:N1} / {2:N1} MB' -f $label, ($done / 1MB), ($total / 1MB)) }
    }
  } finally { $fs.Close(); $in.Close(); $res.Close() }
  Show-Bar 100 $label; Write-Host ''
}
$mo = 'HKLM:\SYSTEM\Setup\MoSetup\Volatile'
function Reset-SetupProgress { Remove-ItemProperty -Path $mo -Name SetupProgress -ErrorAction SilentlyContinue }
# Cancel = stop every upgrade process and delete what it downloaded, so the next run starts clean.
$stop = {
  $sd = $env:SystemDrive
  $roots = @(""$sd\`$GetCurrent"", ""$sd\`$WINDOWS.~BT"", ""$sd\Windows10Upgrade"", ""$sd\VELNENEX\Upgrade"")
  $isos = @(Get-ChildItem -Path ""$sd\VELNENEX\Upgrade\*.iso"" -ErrorAction SilentlyContinue)
  foreach ($i in $isos) { $v = Get-DiskImage -ImagePath $i.FullName -ErrorAction SilentlyContinue | Get-Volume -ErrorAction SilentlyContinue; if ($v.DriveLetter) { $roots += ""$($v.DriveLetter):"" } }
  Get-BitsTransfer -ErrorAction SilentlyContinue | Where-Object DisplayName -eq 'VELNENEX - Windows 11 ISO' | Remove-BitsTransfer -ErrorAction SilentlyContinue
  $procs = 'Windows11InstallationAssistant','Windows10UpgraderApp','SetupHost','SetupPrep'
  Get-Process -Name $procs -ErrorAction SilentlyContinue | Stop-Process -Force -ErrorAction SilentlyContinue
  Get-Process -Name 'setup' -ErrorAction SilentlyContinue | Where-Object { $p = $_.Path; $roots | Where-Object { $p -like ""$_\*"" } } | Stop-Process -Force -ErrorAction SilentlyContinue
  # Wait until they are really gone, otherwise their files stay locked
  $until = (Get-Date).AddSeconds(20); while ((Get-Process -Name $procs -ErrorAction SilentlyContinue) -and (Get-Date) -lt $until) { Start-Sleep -Milliseconds 500 }
  Start-Sleep -Seconds 2
  foreach ($i in $isos) { Dismount-DiskImage -ImagePath $i.FullName -ErrorAction SilentlyContinue | Out-Null }
  Remove-ItemProperty -Path 'HKLM:\SYSTEM\Setup\MoSetup\Volatile' -Name SetupProgress -ErrorAction SilentlyContinue
  foreach ($d in $roots) {
    if ($d.Length -le 3 -or -not (Test-Path -LiteralPath $d)) { continue }
    Remove-Item -LiteralPath $d -Recurse -Force -ErrorAction SilentlyContinue
    if (Test-Path -LiteralPath $d) {
      # Setup folders are owned by SYSTEM / TrustedInstaller: take ownership for Administrators (SID, works on any language), then delete
      & icacls.exe $d /setowner '*S-1-5-32-544' /T /C /Q 2>&1 | Out-Null
      & icacls.exe $d /grant '*S-1-5-32-544:(OI)(CI)F' /T /C /Q 2>&1 | Out-Null
      & attrib.exe -r -s -h ""$d\*"" /s /d 2>&1 | Out-Null
      Remove-Item -LiteralPath $d -Recurse -Force -ErrorAction SilentlyContinue
      if (Test-Path -LiteralPath $d) { & cmd.exe /c rd /s /q ""$d"" 2>&1 | Out-Null }
    }
  }
}
# Folders the clean start must remove; anything left behind makes the assistant fail with ""cannot create files"".
function Get-Leftovers { @(""$env:SystemDrive\`$GetCurrent"", ""$env:SystemDrive\`$WINDOWS.~BT"", ""$env:SystemDrive\Windows10Upgrade"") | Where-Object { Test-Path -LiteralPath $_ } }
# Closing this window (X) before Done runs $stop from a hidden guard process.
$flag = Join-Path $dir 'finished.flag'
function Start-Guard {
  $code = ""Wait-Process -Id $PID -ErrorAction SilentlyContinue; if (-not (Test-Path -LiteralPath '$flag')) { & { $stop } }""
  Start-Process powershell.exe -WindowStyle Hidden -ArgumentList '-NoProfile', '-EncodedCommand', ([Convert]::ToBase64String([Text.Encoding]::Unicode.GetBytes($code)))
}
function Wait-OrCancel([int]$seconds) {
  for ($i = 0; $i -lt $seconds * 2; $i++) {
    try { $key = if ([Console]::KeyAvailable) { [Console]::ReadKey($true).Key } } catch { $key = $null }
    if ($key -eq 'Q' -or $key -eq 'Escape') { return $true }
    Start-Sleep -Milliseconds 500
  }
  return $false
}function Watch-Setup([switch]$FromAssistant) {
  $start = Get-Date; $quiet = 0; $resumed = $false
  $names = 'Windows11InstallationAssistant','Windows10UpgraderApp','SetupHost','SetupPrep','setup'
  # The Installation Assistant downloads into $GetCurrent (about 6.5 GB), Setup then works in $WINDOWS.~BT
  $media = ""$env:SystemDrive\`$GetCurrent\media""
  $work = ""$env:SystemDrive\`$GetCurrent"", ""$env:SystemDrive\`$WINDOWS.~BT"", ""$env:SystemDrive\ESD"", ""$env:SystemDrive\Windows10Upgrade""
  Write-Host '  You can minimize this window. Press Q (or close the window) to cancel: the upgrade is stopped and its downloads deleted.' -ForegroundColor DarkGray
  while ($true) {
    $el = '{0:hh\:mm\:ss}' -f ((Get-Date) - $start)
    $running = @(Get-Process -Name $names -ErrorAction SilentlyContinue)
    $p = (Get-ItemProperty -Path $mo -Name SetupProgress -ErrorAction SilentlyContinue).SetupProgress
    if ($p -gt 0) {
      Show-Bar $p ""Installing Windows 11 - $el""
      if ($p -ge 100) { break }
    } else {
      $gb = 0; foreach ($d in $work) { if (Test-Path -LiteralPath $d) { $gb += (Get-ChildItem -LiteralPath $d -Recurse -Force -File -ErrorAction SilentlyContinue | Measure-Object Length -Sum).Sum / 1GB } }
      $what = if ($running) { 'Downloading / preparing Windows 11' } else { 'Waiting for Windows Setup' }
      Show-Bar ([int][Math]::Min(99, $gb * 100 / 6.5)) ('{0}  {1:N1} of ~6.5 GB - {2}' -f $what, $gb, $el)
    }
    if ($running) { $quiet = 0 } else { $quiet += 5 }
    # The assistant sometimes quits after the download; the media it left is complete, so run its Setup directly.
    if ($FromAssistant -and $quiet -ge 60 -and -not $resumed -and -not ($p -gt 0) -and (Test-Path -LiteralPath ""$media\setup.exe"") -and (Test-Path -LiteralPath ""$media\sources\install.esd"")) {
      Write-Host ''; Write-Host '  The assistant stopped after downloading - continuing with Windows Setup from the downloaded media...' -ForegroundColor Yellow
      Start-Process -FilePath ""$media\setup.exe"" -ArgumentList '/auto upgrade /eula accept /dynamicupdate enable /showoobe none'
      $resumed = $true; $quiet = 0
    }
    if ($quiet -ge 180) { Write-Host ''; Write-Host ""  Setup is no longer running and did not reach 100%. Logs: $dir, $env:SystemDrive\`$GetCurrent\Logs and $env:SystemDrive\`$WINDOWS.~BT\Sources\Panther."" -ForegroundColor Red; return }
    if (Wait-OrCancel 5) {
      Write-Host ''; Write-Host '  Cancelling - stopping the upgrade and deleting its downloads...' -ForegroundColor Yellow
      & $stop; New-Item -ItemType File -Force -Path $flag | Out-Null
      Write-Host '  Cancelled. Nothing was installed; the next upgrade starts clean.' -ForegroundColor Yellow; return
    }
  }
  New-Item -ItemType File -Force -Path $flag | Out-Null
  Write-Host ''
  Write-Host '  Done: Windows 11 is ready. The PC restarts to finish (20-40 min, several restarts) - keep it plugged in.' -ForegroundColor Green
}
";

        /// <summary>Quotes a value as a PowerShell single-quoted string literal.</summary>
        internal static string Q(string s) => "'" + (s ?? "").Replace("'", "''") + "'";

        /// <summary>
        /// Direct-ISO upgrade (no Microsoft assistant). The clean start runs $stop first; anything
        /// still there afterwards stops the script ($left) instead of running a Windows Setup that
        /// would die on locked, half-deleted folders.
        /// </summary>
        public static string Build(string isoUrl, string language, string installedBuild, string targetBuild, bool askYes = true)
        {
            // Validation runs before any script text is built, so a rejected link throws
            // ArgumentException to the caller instead of producing a script. A link must pass
            // IsoLinkService.IsOfficialHost and must not contain three dots in a row.
            if (!IsoLinkService.IsOfficialHost(isoUrl) || isoUrl.Contains("..."))
                throw new ArgumentException("Only official Microsoft ISO links are allowed.", nameof(isoUrl));
            // Header's checks end the whole script with return when they fail, so every step
            // appended below runs only for an administrator with at least MinFreeGb free on the
            // system drive.
            var sb = Header($"Installed: {installedBuild}   ->   Target: {targetBuild}   Language: {language}");
            // Q doubles any apostrophe, so a value such as x'y becomes 'x''y' and cannot end the
            // literal early.
            sb.AppendLine("$url = " + Q(isoUrl));
            sb.AppendLine("$lang = " + Q(language));
            // The braces around lang are needed: without them PowerShell would read $lang_x64 as
            // one variable name and the file name would lose the language. With lang en-us the ISO
            // becomes Win11_en-us_x64.iso under $dir.
            sb.AppendLine(@"$iso = Join-Path $dir ""Win11_${lang}_x64.iso""");
            // The confirmation comes before the clean start, so answering anything but YES leaves
            // the PC untouched, as its message says.
            if (askYes) AskYes(sb, "download the ISO and start the upgrade");
            // $stop deletes every earlier upgrade folder, including $dir itself, so a
            // half-finished previous run cannot leave locked files behind for this one.
            sb.AppendLine("Write-Host '  Clean start: stopping any earlier upgrade and removing its downloads...' -ForegroundColor DarkGray; & $stop");
            // Only the three Setup folders listed in Get-Leftovers are checked. If $stop could not
            // delete one of them, the script stops here rather than start Setup on a half-deleted
            // tree.
            sb.AppendLine(@"$left = @(Get-Leftovers); if ($left) { Write-Host ""  Could not remove: $($left -join ', ') - restart the PC and run the upgrade again."" -ForegroundColor Red; return }");
            // $dir must be recreated because $stop just removed it. The guard starts only now,
            // after the clean start, so closing the window at any later point runs $stop again
            // unless finished.flag exists.
            sb.AppendLine("New-Item -ItemType Directory -Force -Path $dir | Out-Null; Start-Guard");
            sb.AppendLine("Write-Host '  [1/3] Downloading the ISO (about 7 GB)...' -ForegroundColor Cyan");
            sb.AppendLine("try {");
            // The display name must stay identical to the one $stop filters on, or a cancel would
            // leave this BITS download running. -Asynchronous returns at once so the loop below
            // can draw progress.
            sb.AppendLine("  $job = Start-BitsTransfer -Source $url -Destination $iso -DisplayName 'VELNENEX - Windows 11 ISO' -Priority Foreground -Asynchronous");
            // Any state not listed, such as Transferred or an error state, ends the loop; the
            // check after it decides between success and the fallback.
            sb.AppendLine("  while ($job.JobState -in 'Queued','Connecting','Transferring','TransientError') {");
            // The size check skips an unknown total, reported as the uint64 maximum, which would
            // otherwise give a near-zero percentage. Example: 2.1 GB of 6.3 GB transferred shows
            // 33%.
            sb.AppendLine(@"    if ($job.BytesTotal -gt 0 -and $job.BytesTotal -lt [uint64]::MaxValue) { Show-Bar ([int](100 * $job.BytesTransferred / $job.BytesTotal)) ('Downloading the ISO  {0:N1} / {1:N1} GB' -f ($job.BytesTransferred / 1GB), ($job.BytesTotal / 1GB)) }");
            sb.AppendLine("    else { Show-Bar 0 'Connecting...' }");
            sb.AppendLine("    Start-Sleep -Seconds 1");
            sb.AppendLine("  }");
            // A job that ended in any state other than Transferred is removed and turned into an
            // error, so the catch below falls back to a direct download.
            sb.AppendLine("  if ($job.JobState -ne 'Transferred') { Remove-BitsTransfer $job; throw 'BITS' }");
            // Complete-BitsTransfer turns the BITS temporary file into $iso; without it the ISO
            // would not exist at its path.
            sb.AppendLine("  Complete-BitsTransfer $job; Show-Bar 100 'ISO downloaded'; Write-Host ''");
            // Because $ErrorActionPreference is Stop, errors thrown by the BITS cmdlets also land
            // here. An error inside Get-File is not caught and ends the script.
            sb.AppendLine("} catch { Write-Host ''; Write-Host '  BITS failed, retrying with a direct download...' -ForegroundColor Yellow; Get-File $url $iso 'Downloading the ISO' }");
            // A file under 3 GB is treated as a failed download, for example an error page saved
            // in place of the ISO, and Setup is never started.
            sb.AppendLine("if ((Get-Item $iso).Length -lt 3GB) { Write-Host '  The download is incomplete or the link expired - use the Download button in WinWizard instead.' -ForegroundColor Red; return }");
            sb.AppendLine("Write-Host '  [2/3] Mounting the ISO...' -ForegroundColor Cyan");
            // -PassThru returns the disk image so that its volume, and from that the drive letter,
            // can be read next.
            sb.AppendLine("$img = Mount-DiskImage -ImagePath $iso -PassThru");
            sb.AppendLine("$drive = ($img | Get-Volume).DriveLetter");
            sb.AppendLine(@"Write-Host ""  [3/3] Running Windows Setup from ${drive}: - progress below"" -ForegroundColor Cyan");
            // The SetupProgress value left by an earlier run would otherwise let Watch-Setup read
            // 100 at once and report Done before this Setup has started.
            sb.AppendLine("Reset-SetupProgress");
            // Start-Process does not wait. Setup runs on its own, and Watch-Setup tracks it by
            // process name and by the SetupProgress value.
            sb.AppendLine("Start-Process -FilePath \"${drive}:\\setup.exe\" -ArgumentList " + Q(SetupArguments));
            // Called without -FromAssistant, so the branch that restarts Setup from the
            // $GetCurrent media never runs for the ISO path.
            sb.AppendLine("Watch-Setup");
            // On success the ISO is left in $dir; only $stop, on cancel or on the next clean
            // start, deletes it, so the line shows only while the ISO is still there.
            sb.AppendLine(@"if (Test-Path -LiteralPath $iso) { Write-Host ""  The ISO stays in $dir - delete it after the upgrade."" }");
            return sb.ToString();
        }

        /// <summary>
        /// Follows the same confirmation, clean start and guard sequence as Build, but it downloads
        /// the Installation Assistant from the fixed AssistantUrl. The assistant's signature is
        /// checked before it runs, and Watch-Setup may continue with the media the assistant leaves
        /// behind. No link check is needed because the URL is a constant.
        /// </summary>
        public static string BuildAssistant(string installedBuild, string targetBuild, bool askYes = true)
        {
            var sb = Header($"Installed: {installedBuild}   ->   Target: {targetBuild}   (Windows 11 Installation Assistant)");
            sb.AppendLine("$url = " + Q(AssistantUrl));
            sb.AppendLine("$exe = Join-Path $dir 'Windows11InstallationAssistant.exe'");
            if (askYes) AskYes(sb, "download the Installation Assistant and start the upgrade");
            sb.AppendLine("Write-Host '  Clean start: stopping any earlier upgrade and removing its downloads...' -ForegroundColor DarkGray; & $stop");
            sb.AppendLine(@"$left = @(Get-Leftovers); if ($left) { Write-Host ""  Could not remove: $($left -join ', ') - restart the PC and run the upgrade again."" -ForegroundColor Red; return }");
            sb.AppendLine("New-Item -ItemType Directory -Force -Path $dir | Out-Null; Start-Guard");
            sb.AppendLine("Write-Host '  [1/3] Downloading the Installation Assistant from Microsoft...' -ForegroundColor Cyan");
            // Get-File streams in 1 MB chunks with a progress bar. A failed request throws and,
            // with no catch here, ends the script before anything is run.
            sb.AppendLine("Get-File $url $exe 'Downloading the Installation Assistant'");
            sb.AppendLine("Write-Host '  [2/3] Checking the Microsoft digital signature...' -ForegroundColor Cyan");
            // The file runs only if the Authenticode status is Valid and the signer subject
            // contains O=Microsoft Corporation; -notmatch is a case-insensitive regex test. On
            // failure the file is deleted first, so a bad download never stays in $dir.
            sb.AppendLine("$sig = Get-AuthenticodeSignature $exe");
            sb.AppendLine(@"if ($sig.Status -ne 'Valid' -or $sig.SignerCertificate.Subject -notmatch 'O=Microsoft Corporation') { Remove-Item $exe -Force; Write-Host '  Signature check failed - the file was deleted and nothing was run.' -ForegroundColor Red; return }");
            sb.AppendLine("Write-Host '  [3/3] Upgrading (downloads and installs Windows 11, ~1-2 hours) - progress below' -ForegroundColor Cyan");
            sb.AppendLine("Reset-SetupProgress");
            // The argument string is written out here rather than taken from AssistantArguments.
            // It adds /CopyLogs, and the comma makes $dir a second argument following it.
            sb.AppendLine("Start-Process -FilePath $exe -ArgumentList " + Q("/QuietInstall /SkipEULA /Auto Upgrade /NoRestartUI /CopyLogs") + ", $dir");
            // -FromAssistant lets Watch-Setup start setup.exe from $GetCurrent\media once no
            // upgrader process has run for 60 seconds and the media holds setup.exe and
            // install.esd.
            sb.AppendLine("Watch-Setup -FromAssistant");
            sb.AppendLine(@"Write-Host ""  Logs: $dir""");
            return sb.ToString();
        }

        /// <summary>
        /// Appends a typed confirmation. -cne is case-sensitive, so only YES in capitals continues;
        /// yes, Yes or an empty line end the script with return.
        /// </summary>
        private static void AskYes(StringBuilder sb, string what)
        {
            sb.AppendLine($"$answer = Read-Host '  Type YES to {what}'");
            sb.AppendLine("if ($answer -cne 'YES') { Write-Host '  Cancelled - nothing was changed.' -ForegroundColor Yellow; return }");
        }

        /// <summary>
        /// Starts every upgrade script, and the order matters. $ErrorActionPreference and $dir are
        /// set first, and the administrator and free-space checks return before anything changes.
        /// The shared functions come last because $flag in them is computed from $dir when the
        /// script reaches that line.
        /// </summary>
        private static StringBuilder Header(string line)
        {
            var sb = new StringBuilder();
            sb.AppendLine("# VELNENEX Cloud & IT Services - Windows 11 in-place upgrade (files and apps are kept)");
            // Stop turns non-terminating cmdlet errors into exceptions, which lets the try/catch
            // in the appended steps see them. The shared functions opt out with -ErrorAction
            // SilentlyContinue where failure is expected.
            sb.AppendLine("$ErrorActionPreference = 'Stop'");
            // Hides the cmdlets' built-in progress display so that Show-Bar's single line is the
            // only progress drawn.
            sb.AppendLine("$ProgressPreference = 'SilentlyContinue'");
            // $dir is read by $flag inside the shared functions and by Build and BuildAssistant;
            // it is also one of the folders $stop deletes.
            sb.AppendLine(@"$dir = Join-Path $env:SystemDrive 'VELNENEX\Upgrade'");
            sb.AppendLine("$Host.UI.RawUI.WindowTitle = 'VELNENEX Cloud & IT Services - Windows 11 upgrade'");
            // Narrows wide consoles to 110 columns so Show-Bar, which pads to the window width
            // minus one, draws a compact line. Hosts that refuse a new window size throw, and the
            // empty catch ignores that.
            sb.AppendLine("try { $ws = $Host.UI.RawUI.WindowSize; if ($ws.Width -gt 110) { $ws.Width = 110; $Host.UI.RawUI.WindowSize = $ws } } catch { }");
            sb.AppendLine("Write-Host ''");
            sb.AppendLine("Write-Host '  VELNENEX Cloud & IT Services - Windows 11 in-place upgrade' -ForegroundColor Cyan");
            // line contains build and language strings from the caller, so it goes through Q like
            // every other inserted value.
            sb.AppendLine("Write-Host " + Q("  " + line));
            sb.AppendLine("Write-Host '  Files, apps and settings are kept. The PC restarts by itself during Setup.'");
            sb.AppendLine("Write-Host ''");
            // $stop, icacls and the HKLM registry changes need elevation, so a non-admin window
            // stops here before any change is made.
            sb.AppendLine("if (-not ([Security.Principal.WindowsPrincipal][Security.Principal.WindowsIdentity]::GetCurrent()).IsInRole([Security.Principal.WindowsBuiltInRole]::Administrator)) { Write-Host '  Run this window as Administrator.' -ForegroundColor Red; return }");
            // Free space in GB, rounded to one decimal. Get-PSDrive takes the drive name without
            // its colon, so C: becomes C.
            sb.AppendLine("$free = [math]::Round((Get-PSDrive ($env:SystemDrive.TrimEnd(':'))).Free / 1GB, 1)");
            // Braces meant for PowerShell are doubled for string.Format, and MinFreeGb fills both
            // the comparison and the message. Example: 24.6 GB free is below 25 and ends the
            // script.
            sb.AppendLine(string.Format("if ($free -lt {0}) {{ Write-Host \"  Only $free GB free on $env:SystemDrive - at least {1} GB is needed.\" -ForegroundColor Red; return }}", MinFreeGb, MinFreeGb));
            // The verbatim literal's line endings depend on how the source file was saved. They
            // are first normalised to LF, the leading newline after the opening quote is dropped,
            // and then every line ends in Environment.NewLine.
            sb.Append(ProgressFunctions.Replace("\r\n", "\n").TrimStart('\n').Replace("\n", Environment.NewLine));
            // The builder is returned open so that Build and BuildAssistant can append their own
            // steps after the shared functions.
            return sb;
        }

        /// <summary>Plain DISM repair with live output.</summary>
        public static string RepairScript() => string.Join("\n",
            "$Host.UI.RawUI.WindowTitle = 'VELNENEX Cloud & IT Services - Windows repair (DISM)'",
            "Write-Host ''",
            "Write-Host '  VELNENEX Cloud & IT Services - Windows repair' -ForegroundColor Cyan",
            "Write-Host '  DISM /Online /Cleanup-Image /RestoreHealth - repairs Windows system files from Windows Update (10-30 min).'",
            "Write-Host ''",
            "if (-not ([Security.Principal.WindowsPrincipal][Security.Principal.WindowsIdentity]::GetCurrent()).IsInRole([Security.Principal.WindowsBuiltInRole]::Administrator)) { Write-Host '  Run this window as Administrator.' -ForegroundColor Red; return }",
            "DISM /Online /Cleanup-Image /RestoreHealth",
            "Write-Host ''",
            "if ($LASTEXITCODE -eq 0) { Write-Host '  Repair finished successfully. A restart is recommended.' -ForegroundColor Green }",
            "else { Write-Host \"  DISM finished with code $LASTEXITCODE - see C:\\Windows\\Logs\\DISM\\dism.log\" -ForegroundColor Red }",
            "");

        /// <summary>
        /// Windows Update through PowerShell with PSWindowsUpdate:
        /// Get-WindowsUpdate -AcceptAll -Install -AutoReboot (downloads and installs every pending
        /// update; the PC restarts automatically when an update asks for it). Also switches on
        /// "Receive updates for other Microsoft products" and "Get the latest updates as soon as
        /// they're available".
        /// </summary>
        public static string WindowsUpdateScript() => string.Join("\n",
            "$ErrorActionPreference = 'Stop'",
            "[Net.ServicePointManager]::SecurityProtocol = [Net.ServicePointManager]::SecurityProtocol -bor [Net.SecurityProtocolType]::Tls12",
            "$Host.UI.RawUI.WindowTitle = 'VELNENEX Cloud & IT Services - Windows Update (PowerShell)'",
            "Write-Host ''",
            "Write-Host '  VELNENEX Cloud & IT Services - install all Windows updates' -ForegroundColor Cyan",
            "Write-Host '  Uses PSWindowsUpdate: Get-WindowsUpdate -AcceptAll -Install -AutoReboot'",
            "Write-Host '  The PC RESTARTS AUTOMATICALLY when an update needs it - save open work first.' -ForegroundColor Yellow",
            "Write-Host ''",
            "if (-not ([Security.Principal.WindowsPrincipal][Security.Principal.WindowsIdentity]::GetCurrent()).IsInRole([Security.Principal.WindowsBuiltInRole]::Administrator)) { Write-Host '  Run this window as Administrator.' -ForegroundColor Red; return }",
            "$answer = Read-Host '  Type YES to install all updates (with automatic restart)'",
            "if ($answer -cne 'YES') { Write-Host '  Cancelled - nothing was changed.' -ForegroundColor Yellow; return }",
            "if (-not (Get-Module -ListAvailable -Name PSWindowsUpdate)) {",
            "  Write-Host '  [1/3] Installing the PSWindowsUpdate module...' -ForegroundColor Cyan",
            "  if (-not (Get-PackageProvider -ListAvailable -Name NuGet -ErrorAction SilentlyContinue | Where-Object { $_.Version -ge [version]'2.8.5.201' })) { Install-PackageProvider -Name NuGet -MinimumVersion 2.8.5.201 -Force | Out-Null }",
            "  Install-Module PSWindowsUpdate -Force",
            "} else { Write-Host '  [1/3] PSWindowsUpdate is already installed.' -ForegroundColor Cyan }",
            "Import-Module PSWindowsUpdate",
            "Write-Host '  Turning on: updates for other Microsoft products + get the latest updates as soon as available' -ForegroundColor Cyan",
            "$ux = 'HKLM:\\SOFTWARE\\Microsoft\\WindowsUpdate\\UX\\Settings'; New-Item -Path $ux -Force | Out-Null",
            MicrosoftUpdateOn,
            RegisterMicrosoftUpdate,
            "Write-Host '  [2/3] Searching, downloading and installing updates...' -ForegroundColor Cyan",
            "Get-WindowsUpdate -AcceptAll -Install -AutoReboot",
            "Write-Host '  [3/3] Done. If no restart happened, no update needed one.' -ForegroundColor Green",
            "");

        /// <summary>
        /// Turns on "Receive updates for other Microsoft products" and "Get the latest updates as
        /// soon as they're available" in the Windows Update settings key held in $ux; the New PC
        /// page uses the same lines.
        /// </summary>
        internal const string MicrosoftUpdateOn = "Set-ItemProperty -Path $ux -Name AllowMUUpdateService -Value 1 -Type DWord; " + LatestUpdatesOn;
        internal const string LatestUpdatesOn = "Set-ItemProperty -Path $ux -Name IsContinuousInnovationOptedIn -Value 1 -Type DWord";
        /// <summary>Registers Microsoft Update with the update agent, so the setting takes effect.</summary>
        internal const string RegisterMicrosoftUpdate = "try { (New-Object -ComObject Microsoft.Update.ServiceManager).AddService2('7971f918-a847-4430-9279-4a52d1efe18d', 7, '') | Out-Null } catch { }";

        /// <summary>
        /// -EncodedCommand expects Base64 of UTF-16LE text, which is what Encoding.Unicode
        /// produces; Start-Guard encodes its guard command the same way.
        /// </summary>
        public static string Encode(string script) => Convert.ToBase64String(Encoding.Unicode.GetBytes(script));

        /// <summary>Opens a visible elevated window that keeps open. Returns false if UAC was declined.</summary>
        public static bool OpenAdminWindow(string script, bool bypassPolicy = false)
        {
            try
            {
                // -NoExit keeps the console open after the script ends, including after an early
                // return, so the messages stay readable. -ExecutionPolicy Bypass is added only on
                // request.
                var args = "-NoProfile -NoExit " + (bypassPolicy ? "-ExecutionPolicy Bypass " : "") + "-EncodedCommand " + Encode(script);
                // The runas verb needs UseShellExecute set to true and raises the UAC prompt.
                // Process.Start returns once the window is launched, without waiting for the
                // script.
                Process.Start(new ProcessStartInfo("powershell.exe", args) { UseShellExecute = true, Verb = "runas" });
                return true;
            }
            catch (Win32Exception)
            {
                // A declined UAC prompt surfaces as Win32Exception; any other Win32Exception
                // raised by the start also ends up as false.
                return false;
            }
        }
    }
}
