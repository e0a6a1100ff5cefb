/*
 * Grows or shrinks an array by copying it into a new array of the right size and replacing the
 * caller's reference through ref.
 */
using UnityEngine;

public static class ArrayHelper
{
    public static T AddArrayElement<T>(ref T[] array) where T : new()
    {
        return AddArrayElement(ref array, new T());
    }

    /// <summary>
    /// A null array becomes a one-element array. Either way, the added element is returned.
    /// </summary>
    public static T AddArrayElement<T>(ref T[] array, T elToAdd)
    {
        if (array == null)
        {
            array = new T[1];
            array[0] = elToAdd;
            return elToAdd;
        }

        var newArray = new T[array.Length + 1];
        array.CopyTo(newArray, 0);

        newArray[array.Length] = elToAdd;

        array = newArray;

        return elToAdd;
    }

    public static void DeleteArrayElement<T>(ref T[] array, int index)
    {
        // An out-of-range index only logs a warning and leaves the array as it was.
        if (index >= array.Length || index < 0)
        {
            Debug.LogWarning("invalid index in DeleteArrayElement: " + index);
            return;
        }

        var newArray = new T[array.Length - 1];

        // Copies everything except the chosen slot, so deleting index 1 from [a,b,c] gives [a,c].
        for (var i = 0; i < index; ++i)
            newArray[i] = array[i];
        for (var i = index + 1; i < array.Length; ++i)
            newArray[i - 1] = array[i];

        array = newArray;
    }
}
