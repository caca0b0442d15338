using System.Reflection;


namespace JalveLia.AppAccess
{
  public class TLannenoApplicationAccess
  {

    public static string AppExeName()
    {
      // Location of the host program's entry assembly, or of this assembly when no entry assembly
      // is available.
      return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location;
    }

    public static string AppTitle()
    {
      return Assembly.GetExecutingAssembly().GetName().Name;
    }

    /// <summary>
    /// Always returns false without launching anything.
    /// </summary>
    public static bool ShellExecute(string command, string fileName, string parameters, string path, int showCmd)
    {
      return false;
    }

  }
}
