using Grasshopper.Kernel;
using System;

namespace Zaldetec.GH
{
    /// <summary>
    /// Block that signs the user in on a double click and gives the signed-in user's name.
    /// </summary>
    public class LoginComponent : BaseComponent, IDoubleClickableComponent
    {
        public LoginComponent()
          : base("Login", "Login", "Sign in to the cloud service. Double click on the component to sign in.", "Pollination", "Pollination")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("user", "user", "Name of the signed-in user.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var user = PollinationSDK.Helper.CurrentUser;
            if (user == null)
            {
                Message = "Login First!";
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Nobody is signed in.\nPlease double click the component to login!");
                return;
            }
            Message = $"Hi {user.Username}! :)";
            DA.SetData(0, user.Username);
        }

        public override void CreateAttributes()
        {
            m_attributes = new DoubleClickAttributes(this);
        }

        /// <summary>
        /// Signs in when nobody is, then solves again to show the user.
        /// </summary>
        public void RespondToMouseDoubleClick()
        {
            CheckIfLoggedIn(() => ExpireSolution(true));
        }

        protected override System.Drawing.Bitmap Icon => Resource.Pollination;

        public override Guid ComponentGuid => new Guid("84b78fdc-c3eb-4996-bc47-483b38534eb6");
    }
}
