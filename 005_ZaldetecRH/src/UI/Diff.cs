/*
 * Holds one entry in a comparison of two Honeybee objects. The identity fields come from the old
 * object when present, otherwise from the new one. The three flags start true, so each change is
 * accepted with geometry and metadata synced unless the user clears them.
 */
using Eto.Forms;
using Eto.Drawing;
using Honeybee.UI;
using Rhino.UI;
using Rhino.DocObjects;

namespace Zaldetec.RH.UI
{
    public class Diff
    {
        public string ID { get; }
        public string Name { get; }
        public string ObjType { get; }
        public HoneybeeSchema.HoneybeeObject OldObj { get; }
        public HoneybeeSchema.HoneybeeObject NewObj { get; }
        public DiffEnum DiffType { get; }
        public bool Accept { get; set; }
        public bool SyncGeometry { get; set; }
        public bool SyncMetadata { get; set; }
        public Diff(HoneybeeSchema.IDdBaseModel oldObj, HoneybeeSchema.IDdBaseModel newObj, DiffEnum type)
        {
            // When both objects are null, ID, Name and ObjType stay null.
            this.ID = (oldObj ?? newObj)?.Identifier;
            this.Name = (oldObj ?? newObj)?.DisplayName;
            this.ObjType = (oldObj ?? newObj)?.GetType().Name;
            this.OldObj = oldObj;
            this.NewObj = newObj;
            this.DiffType = type;

            this.Accept = true;
            this.SyncGeometry = true;
            this.SyncMetadata = true;
        }
    }

}
