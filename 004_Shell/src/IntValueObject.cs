/*
 * Wraps one mutable int with record-style value semantics, so equality, hashing and ToString all
 * depend on the stored int plus a type contract. Two instances are equal when their contract types
 * match and their ints match. The == and != operators go through Equals after a reference check.
 * Clone copies the value through the protected copy constructor.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

internal sealed class IntValueObject : System.IEquatable<IntValueObject>
{
    private int adapterId;

    public IntValueObject(int adapterId)
    {
        this.adapterId = adapterId;
    }

    protected IntValueObject(IntValueObject original)
    {
        this.adapterId = original.adapterId;
    }

    protected Type GetEqualityContract()
    {
        return typeof(IntValueObject);
    }

    public int GetValue()
    {
        return this.adapterId;
    }

    public void SetValue(int adapterId)
    {
        this.adapterId = adapterId;
    }

    public override string ToString()
    {
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(StringDecoder.GetString(1375963400));
        stringBuilder.Append(StringDecoder.GetString(1375958330));
        // PrintMembers always returns true, so a space is always written before the closing brace.
        if (PrintMembers(stringBuilder))
            stringBuilder.Append(' ');
        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }

    protected bool PrintMembers(System.Text.StringBuilder builder)
    {
        RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append(StringDecoder.GetString(1375963427));
        builder.Append(GetValue());
        return true;
    }

    public static bool operator !=(IntValueObject left, IntValueObject right)
    {
        return !(left == right);
    }

    public static bool operator ==(IntValueObject left, IntValueObject right)
    {
        // The reference check covers both the same instance and both null; a null left with a
        // non-null right falls through to false.
        if ((object)left == (object)right)
            return true;
        if ((object)left != null)
            return left.Equals(right);
        return false;
    }

    public override int GetHashCode()
    {
        // Multiplies the contract type's hash by a fixed constant and adds the int's hash, so two
        // equal instances always hash alike.
        return (EqualityComparer<Type>.Default.GetHashCode(GetEqualityContract()) * -1521134295) + EqualityComparer<int>.Default.GetHashCode(adapterId);
    }

    public override bool Equals(object obj)
    {
        return this.Equals(obj as IntValueObject);
    }

    public bool Equals(IntValueObject other)
    {
        if ((object)this == (object)other)
            return true;
        // The class is sealed, so any non-null other has the same contract and only the ints
        // decide.
        if ((object)other != null && GetEqualityContract() == other.GetEqualityContract())
            return EqualityComparer<int>.Default.Equals(adapterId, other.adapterId);
        return false;
    }

    public IntValueObject Clone()
    {
        return new IntValueObject(this);
    }

    /// <summary>
    /// This out overload only forwards the result of the parameterless GetValue.
    /// </summary>
    public void GetValue(out int adapterIdOut)
    {
        adapterIdOut = GetValue();
    }
}
