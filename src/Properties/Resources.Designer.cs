namespace ICON_BIM_Desktop.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("ICON_BIM_Desktop.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// The first entry of every dropdown: "Please select".
        /// </summary>
        internal static string DefaultDropdownText
        {
            get { return ResourceManager.GetString("DefaultDropdownText"); }
        }
    }
}
