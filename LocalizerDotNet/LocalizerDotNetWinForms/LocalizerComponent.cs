using System;
using System.ComponentModel;

namespace LocalizerDotNetWinForms
{
    /// <summary>
    /// The designer's localizer component: it hands the forms a resource manager whose applied texts
    /// come through the localizer.
    /// </summary>
    public class LocalizerComponent : Component
    {
        /// <summary>
        /// Replaces the form's resource manager with one that localizes each text it applies; the
        /// context of a text is "&lt;form type&gt;:&lt;control name&gt;".
        /// </summary>
        public static void GetResourceManager(Type type, ref ComponentResourceManager resources)
        {
            resources = new LocalizingResourceManager(type);
        }
    }
}
