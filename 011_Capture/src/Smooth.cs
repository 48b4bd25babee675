using UnityEngine;

/// <summary>
/// A wrapper for Mathf.SmoothDamp that stores value rate in struct and exposes
/// the current smoothed value while hiding the internal rates. Usage example:
/// 
/// public class MyClass : MonoBehaviour
/// {
///     public SmoothFloat CursorSpeed = new SmoothFloat(0.5f); // 500 ms smoothing
///     
///     void Update()
///     {        
///         CursorSpeed.Update(25.0f); // Pass target value directly
///         
///         DrawEntities(int idx)
///         {  
///             float speed = CursorSpeed; // Implicit conversion to float
///         }
///     }
/// }
/// </summary>
public struct SmoothFloat
{
    public float Value { get; private set; }
    /// <summary>
    /// This is a struct, so calling Update on a copy, such as one read through a property, leaves
    /// the original unchanged.
    /// </summary>
    public float Smoothing; // How long the smoothing should take

    /// <summary>
    /// The rate is carried between calls; SmoothDamp needs it to keep motion continuous from frame
    /// to frame.
    /// </summary>
    private float valueRateOfChange;

    public SmoothFloat(float smoothing)
    {
        this.Value = 0;
        this.Smoothing = smoothing;
        this.valueRateOfChange = 0;
    }

    public void Update(float targetValue)
    {        
        // SmoothDamp steps by Time.deltaTime, so call this once per frame. A second call in the
        // same frame advances the value twice.
        this.Value = Mathf.SmoothDamp(this.Value, targetValue, ref this.valueRateOfChange, this.Smoothing);
    }

    /// <summary>
    /// The smoothing time applies to this call only; the stored Smoothing and the carried rate are
    /// left unchanged.
    /// </summary>
    public void Update(float targetValue, float smoothing)
    {
        this.Value = Mathf.SmoothDamp(this.Value, targetValue, ref this.valueRateOfChange, smoothing);
    }

    public void ForceValue(float value)
    {
        // The rate is not reset, so the next Update carries on with the old velocity from the
        // forced value.
        this.Value = value;
    }

    public static implicit operator float(SmoothFloat s)
    {
        return s.Value;
    }    
}

/// <summary>
/// A wrapper for Vector3.SmoothDamp that store the value rate of Vector3 in struct and exposes
/// the current smoothed value while hiding the internal rates. Usage example:
///  
/// public class MyClass : MonoBehaviour
/// {
///     public SmoothVector3 FireLocation = new SmoothVector3(0.5f); // 500 ms smoothing
///     
///     void Update()
///     {        
///         FireLocation.Update(transform.position); // Pass target value directly
///         
///         // Draw a fire effect at the correct location
///         CreateFireEffect(FireLocation);
///     }
/// }
/// </summary>
public struct SmoothVector3
{
    public Vector3 Value { get; private set; }
    public float Smoothing;

    private Vector3 valueRateOfChange;

    public SmoothVector3(float smoothing)
    {
        this.Value = Vector3.zero;
        this.Smoothing = smoothing;
        this.valueRateOfChange = Vector3.zero;
    }

    public void Update(Vector3 targetValue)
    {
        this.Value = Vector3.SmoothDamp(this.Value, targetValue, ref this.valueRateOfChange, this.Smoothing);
    }

    public void ForceValue(Vector3 value)
    {
        this.Value = value;
    }

    public static implicit operator Vector3(SmoothVector3 s)
    {
        return s.Value;
    }
}

/// <summary>
/// A wrapper for Mathf.SmoothDamp applied to each component of a Quaternion that stores the value rate in struct and exposes
/// the current smoothed value while hiding the internal rates. Usage example:
///  
/// public class MyClass : MonoBehaviour
/// {
///     public SmoothRotation droneRotation = new SmoothRotation(0.5f); // 500 ms smoothing
///     
///     void Update()
///     {        
///         var rotation = Quaternion.LookRotation(target);
///         droneRotation.Update(rotation); // Pass target value directly
///         
///         // Apply the smoothed rotation
///         transform.rotation = droneRotation;
///     }
/// }
/// </summary>
public struct SmoothRotation
{
    public Quaternion Value { get; private set; }
    public float Smoothing;

    private Quaternion valueRateOfChange;

    public SmoothRotation(float smoothing)
    {
        // Starts at identity, so the first updates move away from identity towards the target.
        this.Value = Quaternion.identity;
        this.Smoothing = smoothing;
        this.valueRateOfChange = new Quaternion(0, 0, 0, 0);
    }

    public void Update(Quaternion targetValue)
    {
        // Each of x, y, z and w is damped on its own and the result is not normalized, so in
        // between it may not be a unit quaternion.
        Quaternion quaternion = Quaternion.identity;
        // Extracting values for each component has no overload where ref value is used as parameter
        for (int idx = 0; idx < 4; idx++)
        {
            // The quaternion indexer returns a copy, so the rate goes through a local to be passed
            // by ref and is then written back.
            float valueRateOfChange = this.valueRateOfChange[idx];
            quaternion[idx] = Mathf.SmoothDamp(this.Value[idx], targetValue[idx], ref valueRateOfChange, this.Smoothing);
            this.valueRateOfChange[idx] = valueRateOfChange;
        }
        this.Value = quaternion;
    }

    public void ForceValue(Quaternion value)
    {
        this.Value = value;
    }

    public static implicit operator Quaternion(SmoothRotation s)
    {
        return s.Value;
    }
}
