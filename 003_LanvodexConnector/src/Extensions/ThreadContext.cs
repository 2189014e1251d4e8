/*
 * Keeps per-thread named values in one synchronized Hashtable shared by all threads. Each key is
 * prefixed with the current managed thread ID, so a value set on one thread is not returned by
 * name on another.
 */
using System.Collections;
using System.Threading;

namespace Lanvodex.Connector.Extensions
{
  public class ThreadContext
  {
    private static readonly Hashtable properties;

    static ThreadContext()
    {
      properties = Hashtable.Synchronized(new Hashtable());
    }

    public static string ProjectId
    {
      get
      {
        // Returns null when nothing is stored or the stored value is not a string.
        return GetProperty("Project Id") as string;
      }
      set
      {
        SetProperty("Project Id", value);
      }
    }

    public static void SetProperty(string key, object value)
    {
      key = Thread.CurrentThread.ManagedThreadId + key;
      if (properties.ContainsKey(key))
      {
        // Null on an existing key removes it; null on a new key is stored as a null value.
        if (value == null)
        {
          properties.Remove(key);
        }
        else
        {
          properties[key] = value;
        }
      }
      else
      {
        properties.Add(key, value);
      }
    }

    public static object GetProperty(string key)
    {
      key = Thread.CurrentThread.ManagedThreadId + key;
      if (properties.ContainsKey(key))
      {
        return properties[key];
      }

      return null;
    }
  }
}
