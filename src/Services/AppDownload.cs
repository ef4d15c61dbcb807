/*
 * Read-only entry for a downloadable app: name, description, link and glyph, plus a flag telling
 * whether the link points straight to a file or to a web page. Kind turns that flag into its
 * display label.
 */
namespace VELNENEX.WinWizard.Services
{
    public sealed class AppDownload
    {
        public string Name { get; }
        public string Description { get; }
        public string Url { get; }
        public bool Direct { get; }
        public string Glyph { get; }
        public string Kind => Direct ? "Direct download" : "Official page";

        public AppDownload(string name, string description, string url, bool direct, string glyph)
        {
            Name = name; Description = description; Url = url; Direct = direct; Glyph = glyph;
        }
    }
}
