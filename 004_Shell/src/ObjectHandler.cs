/// <summary>A state-changed notification that passes only its source.</summary>
internal delegate void ObjectHandler(object sender);
