namespace RENVEBEX.Base
{
    /// <summary>
    /// Base of the items read from the INI files.
    /// </summary>
    public class BaseItemModel
    {
        public string ID { get; set; }

        public string ParentID { get; set; }
    }
}
