using System.Configuration;

namespace Gartalia.DataViewer.Properties {

    internal sealed partial class Settings {

        /// <summary>
        /// Assigns every setting to itself before saving. Mono writes a setting that was never
        /// assigned as an empty value, which reads back as "" (BinPathSearchString would lose its
        /// "child"); an assigned one is written with its value, default or not.
        /// </summary>
        public override void Save() {
            foreach (SettingsProperty property in Properties)
                this[property.Name] = this[property.Name];
            base.Save();
        }
    }
}
