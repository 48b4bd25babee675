using UnityEngine;

/// <summary>
/// A helper class for normalizing a value from a given [Min, Max] range in to range of [0.0f, 1.0f].
/// Min and Max can be set manually or adjusted dynamically.
/// 
/// RangeNormalizer positionNormalizer = new RangeNormalizer();
/// 
/// float normalized = positionNormalizer.GetNormalized(position);
/// // Normalized value is now in the range of [0.0f, 1.0f]
/// 
/// </summary>
[System.Serializable] // Nice to have in inspector
public struct RangeNormalizer
{
    public float Min;
    public float Max;

    public float Center
    {
        get
        {
            return ((this.Max + this.Min) / 2.0f);
        }
        set
        {
            // Both ends move by the same amount, so Range is kept. Example: 0..10 with Center set
            // to 8 becomes 3..13.
            float difference = value - Center;            
            this.Min += difference;
            this.Max += difference;            
        }
    }

    public float Range
    {
        get
        {
            return (this.Max - this.Min);
        }
        set
        {
            // Grows or shrinks evenly about the centre. Example: 0..10 with Range set to 20
            // becomes -5..15.
            float difference = value - Range;
            this.Min -= (difference / 2.0f);
            this.Max += (difference / 2.0f);
        }
    }

    public RangeNormalizer(float min, float max) 
    { 
        this.Min = min;
        this.Max = max;
    }
    
    public float GetNormalized(float newValueInRange)
    {
        // InverseLerp clamps, so values outside [Min, Max] return 0 or 1. When Min equals Max the
        // result is 0.
        return Mathf.InverseLerp(this.Min, this.Max, newValueInRange);
    }

    public float GetSignedNormalized(float newValueInRange)
    {
        // Maps [0, 1] onto [-1, 1]; Center gives 0.
        return -1.0f + 2.0f * GetNormalized(newValueInRange);
    }

    public float GetDenormalized(float normalizedValue)
    {
        return Mathf.Lerp(this.Min, this.Max, normalizedValue);
    }

    /// <summary>
    /// Scales both ends about zero, not about Center. Example: 2..4 times 2 gives 4..8.
    /// </summary>
    public static RangeNormalizer operator *(RangeNormalizer lhs, float rhs) =>
        new RangeNormalizer(lhs.Min * rhs, lhs.Max * rhs);

    public static RangeNormalizer operator /(RangeNormalizer lhs, float rhs) =>
        new RangeNormalizer(lhs.Min / rhs, lhs.Max / rhs);
}
