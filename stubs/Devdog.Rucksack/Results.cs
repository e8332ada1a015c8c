// Stand-in for Devdog.Rucksack's core types: Result<T>, Error, the logger and [CustomSerialization].
using System;
using UnityEngine;

namespace Devdog.Rucksack
{
    public class Error
    {
        public readonly string message;

        public Error(string message)
        {
            this.message = message;
        }

        public override string ToString()
        {
            return message;
        }
    }

    /// <summary>A value, or an error (error == null means success).</summary>
    public struct Result<T>
    {
        public T result;
        public Error error;

        public Result(T result, Error error = null)
        {
            this.result = result;
            this.error = error;
        }

        public static implicit operator Result<T>(T result)
        {
            return new Result<T>(result);
        }
    }

    /// <summary>Marks an item instance field that is saved with the instance.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class CustomSerializationAttribute : Attribute
    {
    }

    public interface ILogger
    {
        /// <summary>Logs only when error is not null.</summary>
        void Error(string message, Error error, UnityEngine.Object context = null);
        void Warning(string message, UnityEngine.Object context = null);
    }

    public class UnityLogger : ILogger
    {
        readonly string prefix;

        public UnityLogger(string prefix)
        {
            this.prefix = prefix;
        }

        public void Error(string message, Error error, UnityEngine.Object context = null)
        {
            if (error != null)
                Debug.LogError(prefix + message + error);
        }

        public void Warning(string message, UnityEngine.Object context = null)
        {
            Debug.LogWarning(prefix + message);
        }
    }
}
