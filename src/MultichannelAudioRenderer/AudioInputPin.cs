/*
 * Declares an input pin that inherits all behaviour from RendererInputPin and only forwards its
 * name and owning filter to the base.
 */
using System.Runtime.InteropServices;
using DirectShow.BaseClasses;
using DirectShow.MediaTypes;
using DirectShow;

namespace MultichannelAudioRenderer
{
    /// <summary>
    /// ComVisible(false) keeps this class hidden from COM even though it carries a Guid.
    /// </summary>
    [Guid("3749FB34-2BD2-424D-B99E-6C37592ADF56")]
    [ComVisible(false)]
    public class AudioInputPin : RendererInputPin
    {
        #region Constructors

        public AudioInputPin(string _name, BaseRendererFilter _filter) : base(_name, _filter)
        {
        }

        #endregion
    }
}
