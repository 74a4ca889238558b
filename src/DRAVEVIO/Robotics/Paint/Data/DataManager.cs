/*
 * Hands out one shared object per type name. AssemblyManager creates the object on the first
 * request, and later calls get the cached one until Dispose releases the cache.
 */
using System;
using System.Collections;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.Reflection;

namespace DRAVEVIO.Robotics.Paint.Data
{
  #region DataManager
  public class DataManager : IDisposable
  {
    public DataManager()
    {
      m_AssemblyManager = new AssemblyManager();
      m_lstDataInstances = new ArrayList();
    }

    /// <summary>
    /// Disposes each cached object that implements IDisposable and swallows any exception, so one
    /// failure doesn't stop the rest. The fields are then set to null, so the manager can't be used
    /// afterwards.
    /// </summary>
    public void Dispose()
    {
      foreach (DataInstance dataInstance in m_lstDataInstances)
      {
        try
        {
          IDisposable instance = dataInstance.Instance as IDisposable;
          if (instance != null)
          {
            instance.Dispose();
          }
        }
        catch
        {
        }
      }

      m_lstDataInstances.Clear();
      m_lstDataInstances = null;
      m_AssemblyManager = null;
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The cache is first searched by exact, case-sensitive type name. A creation exception is
    /// logged and returns null, and a null instance isn't cached, so a later call tries again.
    /// </summary>
    public object GetObject(string type)
    {
      DataInstance dataInstance;
      foreach (DataInstance di in m_lstDataInstances)
      {
        if (di.Type == type)
        {
          return (di.Instance);
        }
      }
      try
      {
        dataInstance = new DataInstance(type, m_AssemblyManager.CreateInstance(type));
      }
      catch (Exception exc)
      {
        Log.Exception(exc);
        return null;
      }
      if (dataInstance.Instance != null)
      {
        m_lstDataInstances.Add(dataInstance);
      }
      return (dataInstance.Instance);
    }

    /// <summary>
    /// A cached instance is matched by type name alone, so the assembly argument only matters on
    /// the first successful creation.
    /// </summary>
    public object GetObject(string type, string assembly)
    {
      DataInstance dataInstance;
      foreach (DataInstance di in m_lstDataInstances)
      {
        if (di.Type == type)
        {
          return (di.Instance);
        }
      }
      try
      {
        dataInstance = new DataInstance(type,
          m_AssemblyManager.CreateInstance(type, assembly));
      }
      catch (Exception exc)
      {
        Log.Exception(exc);
        return null;
      }

      if (dataInstance.Instance != null)
      {
        m_lstDataInstances.Add(dataInstance);
      }
      return (dataInstance.Instance);
    }

    /// <summary>
    /// A null result cast to a value type throws here.
    /// </summary>
    public T GetObject<T>(string type)
    {
      return (T) GetObject(type);
    }

    public T GetObject<T>(string type, string assembly)
    {
      return (T) GetObject(type, assembly);
    }
    // CLASS ******************************************
    protected class DataInstance
    {
      public DataInstance(string type, object instance)
      {
        Type = type;
        Instance = instance;
      }
      public string Type;
      public object Instance;
    }

    // MEMBER *****************************************
    protected AssemblyManager m_AssemblyManager;
    protected ArrayList m_lstDataInstances;
  }
  #endregion
}
