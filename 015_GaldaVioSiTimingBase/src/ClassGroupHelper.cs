/*
 * Two static helpers for class-group configuration: one rewrites raw XML text before it is
 * deserialised, the other tests whether a group lists a given course class name.
 */
using System;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
  public static class ClassGroupHelper
  {
    internal static string PreDeserialise(string configRaw)
    {
      if (!String.IsNullOrEmpty(configRaw) && configRaw.Contains("ClassGroups"))
      {
        // Every occurrence in the text is replaced, not only the root element name.
        configRaw = configRaw.Replace("ClassGroups", "ClassGroupConfig");
      }

      return configRaw;
    }

    public static bool ClassGroupCourseClassNameMatches(ClassGroupConfig.ClassGroup classGroup, string courseClassName)
    {
      foreach (var classGroupClass in classGroup.Class)
      {
        if (classGroupClass.ClassName == courseClassName)
        {
          return true;
        }
      }

      return false;
    }

  }
}
