/*
 * Renderer input pin that extends disconnection: after the base disconnect, it logs the event
 * through the shared AudioAdapter instance and refreshes the tray, then hands back the base
 * result.
 */
#define TRACE

using DirectShow.BaseClasses;
using DirectShow.Interfaces;
using Sonic;
using System;
using System.Runtime.InteropServices;

namespace MultichannelAsioRenderer
{
    [ComVisible(false)]
    [Guid("41C8AB83-5D23-4826-B7A0-12878706C777")]
    public class AudioInputPin : RendererInputPin
    {
        public AudioInputPin(string _name, BaseRendererFilter _filter) : base(_name, _filter) { }

        /// <summary>
        /// Disconnect this pin.
        /// </summary>
        ///
        /// <returns>
        /// The base disconnect's result.
        /// </returns>
        ///
        public override int Disconnect()
        {
            // hr is not checked, so the logging and tray refresh below run whether the base
            // disconnect succeeded or failed.
            int hr = base.Disconnect();

            AudioAdapter.Instance._LOGSRV.SendString("************************ DISCONNECTED renderer.");
            Utilities.UtilityFunctions.RefreshTray();

            return hr;
        }
    }
}
