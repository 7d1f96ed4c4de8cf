using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using ScrewTurn.Wiki.PluginFramework;

namespace WikiHost
{
    /// <summary>
    /// Plays the wiki for the plug-in pack: loads its formatter providers, formats a page with
    /// them and prints the result. Usage: WikiHost PAGE PUBLICDIR (PUBLICDIR ending with "/").
    /// </summary>
    public class Program : IHost
    {
        private readonly string publicDirectory;

        public Program(string publicDirectory)
        {
            this.publicDirectory = publicDirectory;
        }

        public string GetSettingValue(SettingName name)
        {
            return name == SettingName.PublicDirectoryPhysicalPath ? publicDirectory : string.Empty;
        }

        public static void Main(string[] args)
        {
            // Code page 866, which the TeX formatter uses, comes with .NET Framework but not .NET 10.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Console.Write(Format(File.ReadAllText(args[0]), Path.GetFileNameWithoutExtension(args[0]), args[1]));
        }

        /// <summary>
        /// Creates every formatter provider of the plug-in pack, as the wiki does, and runs phases
        /// 1, 2 and 3 over the page text with each provider that asks for the phase.
        /// </summary>
        public static string Format(string text, string page, string publicDirectory)
        {
            List<IFormatterProvider> providers = new List<IFormatterProvider>();
            foreach (Type type in Assembly.Load("ScrewTurnWikiPluginPack").GetTypes())
            {
                if (typeof(IFormatterProvider).IsAssignableFrom(type) && !type.IsAbstract)
                {
                    IFormatterProvider provider = (IFormatterProvider)Activator.CreateInstance(type);
                    provider.Init(new Program(publicDirectory), string.Empty);
                    providers.Add(provider);
                }
            }
            ContextInformation context = new ContextInformation(page);
            foreach (FormattingPhase phase in new[] { FormattingPhase.Phase1, FormattingPhase.Phase2, FormattingPhase.Phase3 })
            {
                foreach (IFormatterProvider provider in providers)
                {
                    if (phase == FormattingPhase.Phase1 ? provider.PerformPhase1 : phase == FormattingPhase.Phase2 ? provider.PerformPhase2 : provider.PerformPhase3)
                        text = provider.Format(text, context, phase);
                }
            }
            foreach (IFormatterProvider provider in providers)
                provider.Shutdown();
            return text;
        }
    }
}
