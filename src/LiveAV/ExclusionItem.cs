/*
 * Holds one scan exclusion as a path string and a type string.
 */
using System;

namespace LiveAV
{
    public class ExclusionItem
    {
        public string Path
        {
            get;
            set;
        }

        public string Type
        {
            get;
            set;
        }
    }
}
