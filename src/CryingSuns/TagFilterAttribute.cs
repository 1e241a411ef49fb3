/*
 * Marks a field with the database type its tag filter refers to, for use by property drawing.
 */
namespace CryingSuns {
    using UnityEngine;

    public class TagFilterAttribute : PropertyAttribute {
        private DatabaseType databaseType;

        public DatabaseType DatabaseType {
            get { return this.databaseType; }
        }

        public TagFilterAttribute(DatabaseType _type) {
            this.databaseType = _type;
        }
    }
}
