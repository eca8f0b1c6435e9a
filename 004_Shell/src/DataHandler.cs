/// <summary>Bytes received on a connection.</summary>
internal delegate void DataHandler(object sender, DataEventArgs2 e);
