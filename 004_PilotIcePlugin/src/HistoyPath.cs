using System.Collections.Generic;
using System.Linq;
using System.IO;
using System;

namespace PilotIcePlugin
{
    /// <summary>
    /// Builds folder-style paths from entries that each hold an id, a parent id and a name. It
    /// walks parent links upward from a starting id and joins the names with Path.Combine,
    /// optionally under a fixed prefix.
    /// </summary>
    public class HistoyPath
    {
        internal class PathElement
        {
            public Guid id;
            public Guid? parentId;
            public string name;
        }

        private string prefix;
        private List<PathElement> listHistoryPath = new List<PathElement>();

        public HistoyPath(string _prefix = "")
        {
            prefix = _prefix;
        }

        /// <summary>
        /// An entry whose id is already present is ignored, so the first name given for an id is
        /// kept.
        /// </summary>
        public void Add(Guid _id, Guid? _parentId, string _name)
        {
            if (listHistoryPath.Where(lhp => lhp.id == _id).Count() < 1)
            {
                listHistoryPath.Add(new PathElement()
                {
                    id = _id,
                    name = _name,
                    parentId = _parentId
                });
            }
        }

        private PathElement GetParent(Guid _parentId)
        {
            return listHistoryPath.Where(lhp => lhp.id == _parentId).FirstOrDefault();
        }

        /// <summary>
        /// The element with the given id supplies the innermost name, and each parent is placed in
        /// front of it. The walk stops at an id that is not listed. Example: with A (no parent) and
        /// B (parent A), GetPath(B.id) gives "A\B". A null id returns the name of the first entry
        /// added. An empty list gives just the prefix.
        /// </summary>
        public string GetPath(Guid? _parentId)
        {
            string path = string.Empty;
            if(listHistoryPath.Count > 0)
            {
                if(_parentId.HasValue == false)
                {
                    path = listHistoryPath[0].name;
                }

                while (_parentId.HasValue == true)
                {
                    PathElement pe = GetParent((Guid)_parentId);
                    if (pe == null)
                    {
                        _parentId = null;
                    }
                    else
                    {
                        _parentId = pe.parentId;
                        path = Path.Combine(pe.name, path);
                    }
                }
            }

            return string.IsNullOrWhiteSpace(prefix) ? path : Path.Combine(prefix, path);
        }
    }
}
