using System.Collections.Generic;

namespace Recognition.Interfaces
{
    /// <summary>
    /// Provides information of entity predicted by LUIS.
    /// </summary>
    public class EntityInfo
    {
        /// <summary>
        /// Gets the type identifier of this entity.
        /// </summary>
        public long ModelTypeId { get; set; }

        /// <summary>
        /// Gets the zero-based index of the first position of this entity.
        /// </summary>
        public long StartIndex { get; set; }

        /// <summary>
        /// Gets the number of characters of this entity.
        /// </summary>
        public long Length { get; set; }

        /// <summary>
        /// Gets a list containing the text of this entity.
        /// </summary>
        public List<string> Values { get; private set; } = new List<string>();
    }
}
