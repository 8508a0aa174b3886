namespace Zaldetec.GH
{
    /// <summary>
    /// Base of the blocks that run a plan, on the cloud service or on this machine; their
    /// attributes (Pollinate_Attributess) show which.
    /// </summary>
    public abstract class Pollinate : BaseComponent
    {
        /// <summary>
        /// True to run on this machine, false to run on the cloud; null until chosen.
        /// </summary>
        public bool? RunLocal { get; set; }

        protected Pollinate(string name, string nickname, string description)
            : base(name, nickname, description, "Pollination", "Pollination")
        {
        }
    }
}
