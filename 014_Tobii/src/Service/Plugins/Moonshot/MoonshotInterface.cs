/*
 * Restarts a tracker by calling the WMI method DoBFn on a fixed BFn instance three times in a set
 * order and checking a status code in each reply. RestartTracker reuses one 4096-byte request
 * buffer and changes only byte 4 before each call. InvokeAndGetStatus runs the call and pulls the
 * status out of the returned data. Any nonzero status throws, so the remaining calls are skipped.
 */
using System;
using System.Management;


namespace Tobii.Service.Plugins.Moonshot
{
  public static class MoonshotInterface
  {
    private static int GetIntFromByteArray(byte[] bArray, int offset)
    {
      // Reads four bytes as a little-endian signed int. For example, bytes 01 00 00 00 give 1, and
      // FF FF FF FF give -1.
      return bArray[0+offset] | bArray[1+offset]<<8 | bArray[2+offset]<<16 | bArray[3+offset]<<24;
    }

    private static string ResultToString(int val)
    {
      switch (val)
      {
      case 0:
       return "Success";
      case -1:
       return "Function execution erroneous";
      case -2:
       return "Function not supported";
      default:
       return "Unknown error";
      }
    }

    private static int InvokeAndGetStatus(ManagementObject m, ManagementBaseObject inParams)
    {
      using (ManagementBaseObject outParams = m.InvokeMethod("DoBFn", inParams, null))
      using (ManagementBaseObject data = (ManagementBaseObject)outParams["Data"])
      {
        // The status is the int stored at byte offset 20 of the returned Bytes array.
        return GetIntFromByteArray((byte[])data["Bytes"], 20);
      }
    }

    public static void RestartTracker()
    {
      byte[] arg1 = new byte[4096];
      arg1.Initialize();
      arg1[0] = 32;

      using (ManagementObject m = new ManagementObject("root\\WMI", "BFn.InstanceName='ACPI\\PNP0C14\\0_0'", null))
      using (ManagementBaseObject inParams = m.GetMethodParameters("DoBFn"))
      using (ManagementClass c = new ManagementClass("root\\WMI", "BDat", null))
      using (ManagementObject o = c.CreateInstance())
      {
      arg1[4] = 32;
      o["Bytes"] = arg1;
      inParams["Data"]=o;
      
      int intVal = InvokeAndGetStatus(m, inParams);
      if (intVal != 0)
        throw new Exception("Failed WMI call: " + ResultToString(intVal));
        
      arg1[4] = 34;
      o["Bytes"] = arg1;
      inParams["Data"]=o;

      intVal = InvokeAndGetStatus(m, inParams);
      if (intVal != 0)
        throw new Exception("Failed WMI call: " + ResultToString(intVal));

      arg1[4] = 33;
      o["Bytes"] = arg1;
      inParams["Data"]=o;

      intVal = InvokeAndGetStatus(m, inParams);
      if (intVal != 0)
        throw new Exception("Failed WMI call: " + ResultToString(intVal));
      }
    }
  }
}
