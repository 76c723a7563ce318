using System;

namespace MultichannelAsioRenderer
{
    /// <summary>Raised with the renderer whose state or last error changed.</summary>
    public class MultichannelAsioRendererEventArgs : EventArgs
    {
        public MultichannelAsioRendererEventArgs(MultichannelAsioRenderer renderer)
        {
            Renderer = renderer;
        }

        public MultichannelAsioRenderer Renderer { get; }
    }
}
