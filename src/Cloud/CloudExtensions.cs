using Parse;
using System;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Extension methods on the Parse types the game uses.
/// </summary>
public static class CloudExtensions
{
    /// <summary>
    /// Runs the action when the task ends, faulted or not; an exception the action throws is
    /// logged instead of being lost in the continuation.
    /// </summary>
    public static Task ContinueWithCatch<T>(this Task<T> task, Action<Task<T>> action)
    {
        return task.ContinueWith(t =>
        {
            try
            {
                action(t);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        });
    }

    /// <summary>
    /// The field as T, or T's default when the object lacks it.
    /// </summary>
    public static T GetOrDefault<T>(this ParseObject parseObject, string key)
    {
        if( parseObject == null || !parseObject.ContainsKey(key) )
            return default(T);
        return parseObject.Get<T>(key);
    }
}
