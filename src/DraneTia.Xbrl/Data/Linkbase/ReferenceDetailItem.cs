using System.Runtime.InteropServices;

namespace DraneTia.Xbrl.Data.Linkbase
{
    /// <summary>
    /// Represents a key/valie pair in a rerference link detail
    /// </summary>
    [ComVisible(true)]
    public sealed class ReferenceDetailItem
    {
        /// <summary>
        /// Gets the key.
        /// </summary>
        /// <value>
        /// The key.
        /// </value>
        public string Key { get; internal set; }
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public string Value { get; internal set; }
    }
}
