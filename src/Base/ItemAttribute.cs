using System;

namespace RENVEBEX.Base
{
    /// <summary>
    /// The name that a log line shows for a LogLevel.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ItemAttribute : Attribute
    {
        public ItemAttribute(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }
    }
}
