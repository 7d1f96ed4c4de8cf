// Stand-in for ScrewTurn Wiki's plug-in framework (a host, not rebuilt): the formatter provider
// interface and the host, context and setting types that formatters use, as plain types.
namespace ScrewTurn.Wiki.PluginFramework
{
    public enum FormattingPhase
    {
        Phase1,
        Phase2,
        Phase3
    }

    public enum SettingName
    {
        PublicDirectoryPhysicalPath
    }

    /// <summary>The wiki as a provider sees it.</summary>
    public interface IHost
    {
        string GetSettingValue(SettingName name);
    }

    /// <summary>What is being formatted: the page's name, or null for text outside a page.</summary>
    public class ContextInformation
    {
        public ContextInformation(string page)
        {
            Page = page;
        }

        public string Page { get; }
    }

    public class ComponentInformation
    {
        public ComponentInformation(string name, string author, string url)
        {
            Name = name;
            Author = author;
            Url = url;
        }

        public string Name { get; }
        public string Author { get; }
        public string Url { get; }
    }

    /// <summary>A plug-in that formats page text in the phases it asks for.</summary>
    public interface IFormatterProvider
    {
        bool PerformPhase1 { get; }
        bool PerformPhase2 { get; }
        bool PerformPhase3 { get; }
        string Format(string raw, ContextInformation context, FormattingPhase phase);
        void Init(IHost host, string config);
        void Shutdown();
        ComponentInformation Information { get; }
    }
}
