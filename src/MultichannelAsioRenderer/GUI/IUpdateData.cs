namespace MultichannelAsioRenderer.GUI
{
    /// <summary>A property page that refreshes itself when its renderer raises updateData.</summary>
    public interface IUpdateData
    {
        void updateData(object sender, MultichannelAsioRendererEventArgs e);
    }
}
