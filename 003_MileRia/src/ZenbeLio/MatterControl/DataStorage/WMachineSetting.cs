namespace ZenbeLio.MatterControl.DataStorage
{
    /// <summary>
    /// The product's row of the WMachineSetting table: the material and profile last chosen for a
    /// machine, by machine name.
    /// </summary>
    public class WMachineSetting : Entity
    {
        public string Name { get; set; }
        public string Material { get; set; }
        public string Profile { get; set; }
    }
}
