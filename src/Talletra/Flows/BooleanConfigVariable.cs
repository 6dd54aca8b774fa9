namespace Talletra.Flows
{
    /// <summary>
    /// An on/off switch of a flow builder, off as a whole when an ancestor builder's switch is off.
    /// </summary>
    public class BooleanConfigVariable : FluentClass, IBooleanConfigVariable
    {
        private IBooleanConfigVariable _parent;

        public BooleanConfigVariable(IBooleanConfigVariable parent = null)
        {
            _parent = parent;
            Enabled = true;
        }

        public bool Enabled { get; set; }

        public bool EnabledWithAncestors
        {
            get { return Enabled && (_parent == null || _parent.EnabledWithAncestors); }
        }
    }
}
