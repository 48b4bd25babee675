/*
 * Declares three interfaces with the same shape, one each for raw low-frequency head position,
 * low-frequency head rotation and multiple-faces data. Each exposes a single event carrying its
 * own event-args type, plus Start and Stop methods. Consumers subscribe to that event, and the
 * interfaces hold no state of their own.
 */
using System;
using System.ComponentModel.Composition;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.EyeTracking;


namespace Tobii.EyeX.Core.Nodes {
	public interface IRawLowFreqHeadPositionDataModule {
		event EventHandler<LowFreqHeadPositionDataEventArgs> RawLowFreqHeadPositionData;
		void Start();
		void Stop();
	}

	public interface IRawLowFreqHeadRotationDataModule {
		event EventHandler<LowFreqHeadRotationDataEventArgs> RawLowFreqHeadRotationData;
		void Start();
		void Stop();
	}

	public interface IRawMultipleFacesDataModule {
		event EventHandler<MultipleFacesDataEventArgs> RawMultipleFacesData;
		void Start();
		void Stop();
	}
}
