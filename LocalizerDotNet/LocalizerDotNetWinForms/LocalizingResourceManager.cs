/*
 * After the base class applies a component's resources, reads the culture's resource set again
 * and, for each string entry named "<objectName>.<Property>", writes the localized text into that
 * writable string property. The context is the type's full name plus the object name, for example
 * "MyApp.MainForm:okButton" for the key "okButton.Text".
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Resources;
using LocalizerDotNetAPI;

namespace LocalizerDotNetWinForms
{
    /// <summary>
    /// A component resource manager that passes every text it applies through the localizer.
    /// </summary>
    internal class LocalizingResourceManager : ComponentResourceManager
    {
        private readonly string m_context;

        public LocalizingResourceManager(Type type) : base(type)
        {
            m_context = type.FullName;
        }

        public override void ApplyResources(object value, string objectName, CultureInfo culture)
        {
            base.ApplyResources(value, objectName, culture);

            // A null culture means the current UI culture; the two true arguments load the set if
            // needed and fall back to parent cultures.
            ResourceSet resourceSet = GetResourceSet(culture ?? CultureInfo.CurrentUICulture, true, true);
            if (resourceSet == null)
                return;

            string prefix = objectName + ".";
            foreach (DictionaryEntry entry in resourceSet)
            {
                var key = (string)entry.Key;
                var text = entry.Value as string;
                if (text == null || !key.StartsWith(prefix, StringComparison.Ordinal))
                    continue;

                PropertyInfo property = value.GetType().GetProperty(key.Substring(prefix.Length), typeof(string));
                if (property != null && property.CanWrite)
                    property.SetValue(value, Localizer.Localize(m_context + ":" + objectName, text), null);
            }
        }
    }
}
