/*
 * An enumerable collection of tags identified by a string Id.
 */
using System.Collections.Generic;

namespace CryingSuns.Tools
{
    public interface ITaggable :  IEnumerable<Tag>
    {
        string Id { get; }
    }
}
