/*
 * Groups several InValidHBObj errors under one object whose own message points to the list;
 * HasError becomes true once any entry is added.
 */
using HoneybeeSchema;
using System.Collections.Generic;
using Text = System.Text;

namespace Core
{
    public class InValidHBObjCollection : InValidHBObj
    {
        public List<InValidHBObj> ErrorCollection { get; set; }
        public bool HasError
        {
            get => ErrorCollection.Count > 0;
        }
        public InValidHBObjCollection() : base((string)null, "Check ErrorCollection")
        {
            ErrorCollection = new List<InValidHBObj>();
        }
        public void Add(InValidHBObj err)
        {
            ErrorCollection.Add(err);
        }
        public void AddRange(IEnumerable<InValidHBObj> errs)
        {
            ErrorCollection.AddRange(errs);
        }
    }
}
