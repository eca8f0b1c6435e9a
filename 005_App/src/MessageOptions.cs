/*
 * Holds the settings of one message prompt in readonly fields that the constructor assigns once,
 * unchanged and unvalidated, so null strings or lists pass through as given.
 */
using System.Collections.Generic;

internal sealed class MessageOptions
{
    public readonly bool
        isModal;

    public readonly bool
        isTopmost;

    public readonly ushort
        timeout;

    public readonly byte
        iconKind;

    public readonly string
        title;

    public readonly string
        message;

    public readonly string
        defaultButton;

    public readonly IReadOnlyList<DetailedConfigRecord>
        buttons;

    public MessageOptions(bool isModal, bool isTopmost, ushort timeout, byte iconKind, string title, string message, string defaultButton, IReadOnlyList<DetailedConfigRecord> buttons)
    {
        this.isModal = isModal;
        this.isTopmost = isTopmost;
        this.timeout = timeout;
        this.iconKind = iconKind;
        this.title = title;
        this.message = message;
        this.defaultButton = defaultButton;
        // Stores the caller's list reference, so the readonly field cannot be reassigned but the
        // list it points to is shared.
        this.buttons = buttons;
    }
}
