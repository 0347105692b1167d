/*
 * Host contract that exposes a native parent window handle and driver info. Callers use it to add
 * single points or batches of int values keyed by index, with analog and digital data kept
 * separate, and to show warnings and start or stop sampling.
 */
using CyleMex.OscilloScope.Model;
using System;
using System.Collections.Generic;

namespace CyleMex.OscilloScope.Common
{
    public interface IOscilloScopeHost
    {
        IntPtr ParentWindow { get; set; }
        DriverInfo DriverInfo { get; set; }

        void AddPoint(int index, int value, bool isAnalog = true);
        void AddPoints(Dictionary<int, List<int>> analogDatas, Dictionary<int, List<int>> digitalDatas);
        void ShowWarning(String message);
        void StartSample();
        void StopSample();
    }
}
