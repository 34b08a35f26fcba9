namespace DorreLin.Droid
{
    /// <summary>
    ///  Class containing all references to resources suchs as icons, layouts and other.
    ///  This class is auto generated at compile time, and updated when a file is added under
    ///  the Resources folder. The auto generation ensures that all resources are given a unique id.
    ///  If you don't have a file in the folder First add it in Visual Studio, then compile 
    ///  and it will be added to the R class.
    /// </summary>
    public partial class Resource
    {
        public partial class Style
        {
            static Style()
            {
                Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private Style()
            {
            }
        }
    }
}
