using Tobii.EyeX.Troubleshoot.NativeWinApi;

namespace Tobii.EyeX.Troubleshoot.Scanning.Helpers.NativeUSB
{
  /// <summary>
  /// The USBBus device manages finding all USB controllers
  /// and adding them as children of the computer.
  /// </summary>
  public class USBBus : Device
  {
      /// <summary>
      /// Construction performs the whole scan, so creating a USBBus enumerates every controller.
      /// </summary>
      public USBBus() : base(null, null)
      {
          ScanBus();
      }

      protected override string GetAsText()
      {
          return "My Computer";
      }

      /// <summary>
      /// Adds controllers at index 0, 1, 2 and so on until the USBController constructor throws.
      /// The first failure ends the scan, so indexes after a gap are never tried.
      /// </summary>
      bool ScanBus()
      {
          bool returnValue = true;
          int controllerIndex = 0;

          //start enumerating controllers from index 0
          while(returnValue)
          {
              try
              {
                  Devices.Add(new USBController(this, controllerIndex));
              }
              catch
              {
                  returnValue = false;
              }
              controllerIndex++;
          }

          //if my computer has at least 0 controllers exit success
          if(Devices.Count >= 0)
              return true;
          return false;
      }
  }
}
