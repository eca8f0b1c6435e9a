/// <summary>Handler for a frame received from the device.</summary>
internal delegate void Callback(object? sender, DataEventArgs e);
