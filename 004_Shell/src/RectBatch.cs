using System.Collections.Generic;

/// <summary>A screen update: the rectangles (tiles) that changed, each compressed.</summary>
[MessageRecord]
internal struct RectBatch
{
    [Length(0)]
    public List<RectRecord> Rects;
}
