namespace GaldaVio.SiTiming
{
    /// <summary>
    /// The event validation: the workflow's checks are loaded into the tree, which is shown once
    /// loaded (and reloaded after a recalculation or a Mark Done while it is showing).
    /// </summary>
    public partial class EventView
    {
        private void LoadWorkflow()
        {
            this.workflowTree.SetData(this.workflow.LoadWorkflow());
            this.workflowTree.Visible = true;
        }
    }
}
