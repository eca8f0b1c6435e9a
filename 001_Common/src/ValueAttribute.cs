/*
 * Attribute carrying one integer, set once through the constructor and read with GetValue; at most
 * one per field.
 */
using System;

[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
sealed class ValueAttribute : Attribute
{
    private int value;
    public ValueAttribute(int value)
    {
        SetValue(value);
    }

    public int GetValue()
    {
        return value;
    }

    private void SetValue(int value)
    {
       this.value= value;
    }
}
