/*
 * Reports whether at least one supported LED keyboard is present, using reflection on an LED
 * control assembly. Check registers each listed product with a configuration object, creates a
 * controller from it, reads the controller's device count and then disposes it. A missing DLL, a
 * null controller or any reflection failure gives false, and failures after the file is found are
 * logged.
 */
namespace Tobii.EyeX.Interaction.Core.Constraints
{
  using System;
  using System.IO;
  using System.Reflection;

  using Tobii.Common.Logging;

  /// <summary>
  /// A class that let us dynamically load the keyboard LED control dll (if we have it).
  /// </summary>
  public class KeyboardLightEffectSupport : IKeyboardLightEffectSupport
  {
    /// <summary>
    /// These are names of static fields on the products type. Each field's value must have Vid and
    /// Pid fields, which are passed to EnableProduct as vendor id first, then product id.
    /// </summary>
    private readonly string[] MlkProductsFields =
    {
      "CyberelCassiniMlkUsSmallKey",
      "CyberelCassiniMlkUsLargeKey",
      "CyberelCassiniMlkIntlSmallKeyPid",
      "CyberelCassiniMlkIntlLargeKeyPid",
      "CyberelCassiniMlkSmallZonePid",
      "CyberelCassiniMlkLargeZonePid"
    };

    private const string DllName = "Tobii.LedControl.dll";
    private const string LedControlClassName = "Tobii.LedControl.LedControl";
    private const string ConfigurationClassName = "Tobii.LedControl.LedControlConfiguration";
    private const string ProductsClassName = "Tobii.LedControl.Device.Products";
    private const string CreateMethodName = "Create";
    private const string EnableProductMethodName = "EnableProduct";
    private const string DisposeMethodName = "Dispose";
    private const string PropertyName = "DeviceCount";


    public bool Check()
    {
      // The name is relative, so it is resolved against the process's current directory, not this
      // assembly's folder.
      if (!File.Exists(DllName))
      {
        return false;
      }

      try
      {
        var assembly = Assembly.LoadFrom(DllName);

        var ledControlType = assembly.GetType(LedControlClassName);
        var createMethod = ledControlType.GetMethod(CreateMethodName);

        var configType = assembly.GetType(ConfigurationClassName);
        var enableProductMethod = configType.GetMethod(EnableProductMethodName);
        var ledControlConfiguration = Activator.CreateInstance(configType);

        var productsType = assembly.GetType(ProductsClassName);

        foreach (var field in this.MlkProductsFields)
        {
          var productInfo = productsType.GetField(field).GetValue(null);
          var productId = productInfo.GetType().GetField("Pid").GetValue(productInfo);
          var vendorId = productInfo.GetType().GetField("Vid").GetValue(productInfo);

          enableProductMethod.Invoke(ledControlConfiguration, new[] { vendorId, productId });
        }

        // Create is called as a static method that takes the configuration; if the method is
        // missing, the result is null and Check returns false.
        var ledControlInstance = createMethod?.Invoke(null, new object[] { ledControlConfiguration });
        if (ledControlInstance == null)
        {
          return false;
        }

        var deviceCountProperty = ledControlType.GetProperty(PropertyName);
        // A missing DeviceCount property gives null, which Convert.ToInt32 turns into 0, so Check
        // returns false.
        var value = Convert.ToInt32(deviceCountProperty?.GetValue(ledControlInstance));

        ledControlType.GetMethod(DisposeMethodName)?.Invoke(ledControlInstance, null);

        return value > 0;
      }
      catch (Exception exception)
      {
        this.LogError($"LedControl.dll found, but could not create control from {LedControlClassName}", exception);
      }

      return false;
    }
  }
}
