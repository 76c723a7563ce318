/*
 * Lists the status codes the renderer reports, each tagged with a Text attribute that holds its
 * message.
 */
using MultichannelAsioRenderer;

/// <summary>
/// Status codes of the renderer's driver, format, routing and volume calls. getLastErrorMessage
/// gives the Text of the last code.
/// </summary>
public enum RendererError
{
    /// <summary>
    /// Only NoError is given a value. The rest number on from 0 in declaration order, so inserting
    /// a member renumbers every later code.
    /// </summary>
    [Text("No error.")]
    NoError = 0,
    [Text("Audio device not found.")]
    DeviceNotFound,
    [Text("Audio device could not be initialized.")]
    DeviceInitializationError,
    [Text("Driver error.")]
    DriverError,
    [Text("Error initializing the driver.")]
    ErrorInitializingDriver,
    [Text("Samplerate not supported by the driver.")]
    SampleRateNotSupported,
    [Text("Sample format not supported by the driver.")]
    SampleFormatNotSupported,
    [Text("No output format selected.")]
    NoOutputFormat,
    [Text("No sample provider.")]
    NoSampleProvider,
    [Text("No volume processor.")]
    NoVolumeProcessor,
    [Text("No channel mapping.")]
    NoChannelMapping,
    [Text("Invalid input channel.")]
    InvalidInputChannel,
    [Text("Invalid output channel.")]
    InvalidOutputChannel,
    [Text("Invalid output channel count.")]
    InvalidOutputChannelCount,
    [Text("Renderer not initialized.")]
    RendererNotInitialized
}
