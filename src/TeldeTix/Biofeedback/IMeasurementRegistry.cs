/*
 * Holds an enumerable set of measurements, finds one by id, raises events on additions and
 * removals, and reports whether it is ready.
 */
using System;
using System.Collections.Generic;

using TeldeTix.Data;

namespace TeldeTix.Biofeedback
{
    public interface IMeasurementRegistry : IEnumerable<Measurement>
    {
        event Action MeasurementAdded;
        event Action MeasurementRemoved;

        Measurement FindMeasurement(string measurementId);

        bool IsReady{ get; }
    }
}
