using System.Drawing;

namespace PELTELOR.ElreVia.NWLEditor
{
    /// <summary>
    /// Container class for coomon color definitions
    /// </summary>
    public static class CommonDefinitions
    {
        /// <summary>
        /// Light yellow
        /// </summary>
        public static Color SafetyLightYellow = Color.FromArgb(255, 255, 185);
        /// <summary>
        /// Standard yellow
        /// </summary>
        public static Color SafetyStandardYellow = Color.FromArgb(250, 250, 5);

        /// <summary>
        /// Dark yellow
        /// </summary>
        public static Color SafetyDarkYellow = Color.FromArgb(240, 240, 10);
        /// <summary>
        /// Gold
        /// </summary>
        public static Color SafetyDarkDarkYellow = Color.Gold;

        /// <summary>
        /// Red
        /// </summary>
        public static Color SafetyRed = Color.FromArgb(200, 0, 0);
    }
}
