/*
 * Receives audio-session event notifications and passes only the event's name to the shared
 * AudioAdapter instance's _LOGSRV.SendString. Every handler ignores its arguments, so volumes,
 * names, states and reasons are neither logged nor acted on.
 */
using NAudio.CoreAudioApi.Interfaces;
using System;
using AudioAdapter = MultichannelAsioRenderer.AudioAdapter;

/// <summary>
/// Each callback reads AudioAdapter.Instance when the event arrives, so Instance must already be
/// set, or the callback throws a NullReferenceException.
/// </summary>
public class EventCallbacks : IAudioSessionEventsHandler
{
    public void OnChannelVolumeChanged(uint channelCount, IntPtr newVolumes, uint channelIndex)
    {
        AudioAdapter.Instance._LOGSRV.SendString($"OnChannelVolumeChanged");
    }
    public void OnDisplayNameChanged(string displayName)
    {
        AudioAdapter.Instance._LOGSRV.SendString($"OnDisplayNameChanged");
    }
    public void OnGroupingParamChanged(ref Guid groupingId)
    {
        AudioAdapter.Instance._LOGSRV.SendString($"OnGroupingParamChanged");
    }
    public void OnIconPathChanged(string iconPath)
    {
        AudioAdapter.Instance._LOGSRV.SendString($"OnIconPathChanged");
    }
    /// <summary>
    /// The disconnect reason is dropped, so the log cannot tell one cause of disconnection from
    /// another.
    /// </summary>
    public void OnSessionDisconnected(AudioSessionDisconnectReason disconnectReason)
    {
        AudioAdapter.Instance._LOGSRV.SendString($"OnSessionDisconnected");
    }
    public void OnStateChanged(AudioSessionState state)
    {
        AudioAdapter.Instance._LOGSRV.SendString($"OnStateChanged");
    }
    public void OnVolumeChanged(float volume, bool isMuted)
    {
        AudioAdapter.Instance._LOGSRV.SendString($"OnVolumeChanged");
    }
}
