using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SPConnectorLib
{
  static class ClientObjectTools
  {
    /// <summary>
    /// Удаляет закэшированные результаты вызова метода методе объект
    /// </summary>
    /// <param name="methodName">Имя метода, под которым закэширован результат</param>
    /// <returns>true, если метод был в кэше и был удален</returns>
    internal static bool ClearMethodCache(this ClientObject self, string methodName)
    {
      // Reads the non-public ObjectData property by reflection; any failure along the way is
      // swallowed and reported as false.
      try
      {
        var propoperty = self.GetType().GetProperty("ObjectData", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty);
        if (propoperty != null && propoperty.GetMethod != null)
        {
          var objectData = propoperty.GetMethod.Invoke(self, new object[] { }) as ClientObjectData;
          if (objectData != null && objectData.MethodReturnObjects != null)
          {
            // MethodReturnObjects - это Dictionary<string, object>
            return objectData.MethodReturnObjects.Remove(methodName);
          }
        }
      }
      catch (Exception) { }
      return false;
    }


    /// <summary>
    /// Result is clamped to at least 2000 and at most int.MaxValue; 2000 is also returned when the
    /// context is not a ClientContext or the read throws.
    /// </summary>
    internal static int GetThrottlingLimitExt(this ClientRuntimeContext context)
    {
      // Получаем лимит из свойства MaxItemsPerThrottledOperation сайта

      try
      {
        uint raw = (context as ClientContext).Site.MaxItemsPerThrottledOperation;
        // The value is uint, so anything above int.MaxValue is capped before the cast to int.
        if (raw > int.MaxValue) return int.MaxValue;
        if (raw < 2000) return 2000;
        return (int)raw;
      }
      catch
      {
        return 2000;
      }
    }


    /// <summary>
    /// Matches the server error type name exactly, with case-sensitive comparison.
    /// </summary>
    internal static bool IsSPQueryThrottledException(this ServerException e)
    {
      return e.ServerErrorTypeName == "Microsoft.SharePoint.SPQueryThrottledException";
    }

  }
}
