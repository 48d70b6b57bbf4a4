/*
 * Exposes one shared instance of the application settings class, made when the type is first
 * initialised and returned on each Instance call.
 */
using System.Configuration;

namespace App
{
    [global:: System.Runtime.CompilerServices.CompilerGenerated()]
    [global:: System.CodeDom.Compiler.GeneratedCodeAttribute( "Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0" )]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        public static Settings Instance()
        {
            return defaultInstance;
        }

        /// <summary>
        /// Synchronized wraps the settings so calls from several threads are serialised.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
    }
}
