namespace MHairStyleStudio.Properties
{
    /// <summary>
    /// Reads the images of Resources.resx by name.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal Resources()
        {
        }

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("MHairStyleStudio.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap checker
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("checker"); }
        }

        internal static global::System.Drawing.Bitmap cross
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("cross"); }
        }

        internal static global::System.Drawing.Bitmap pivot
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("pivot"); }
        }

        internal static global::System.Drawing.Bitmap pixel
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("pixel"); }
        }
    }
}
