// Setup forms' helper (007, 030): the product's palette used by the setup forms.
using System.Drawing;

namespace DiscoverySetup
{
    public static class clsColor
    {
        /// <summary>Pantone 285 C, the dark blue of the form and the nav bar.</summary>
        public static readonly Color clrPantone285C = Color.FromArgb(0, 114, 206);
        /// <summary>Pantone 2915 C, the light blue of the service buttons.</summary>
        public static readonly Color clrPantone2915C = Color.FromArgb(98, 181, 229);
        /// <summary>Pantone 7409 C, the amber a button shows while the mouse is over it.</summary>
        public static readonly Color clrPantone7409C = Color.FromArgb(240, 179, 35);
        public static readonly Color clrVerBG_White = Color.FromArgb(255, 255, 255);
    }
}
