/*
 * Rhino panel that builds an HBMainPanelViewModel for its document and binds its own Content to
 * the view model's Content.
 */
using Honeybee.UI;
using Eto.Forms;
using Rhino;
using System;
using System.Runtime.InteropServices;
using Pollination.Key;

namespace Zaldetec.RH.UI
{
    [Guid("F56481E0-8696-4493-9D0A-C4FD4224932F")]
    public class HBMainPanel : Panel
    {
        public HBMainPanel(uint documentRuntimeSerialNumber)
        {
            var _vm = new HBMainPanelViewModel(documentRuntimeSerialNumber);
            this.DataContext = _vm;

            this.Bind(c => c.Content, _vm, m => m.Content);

        }
    }
    
}
