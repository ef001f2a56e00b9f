/*
 * A spectral reading of BinCount bins, each an optional 2D point, plus IsActual and an optional
 * time.
 */
using UnityEngine;

namespace TeldeTix.Data
{
    public interface ISpectralDataChannel : ITemporal
    {
        bool IsActual { get; }

        int BinCount { get; }

        Vector2? this[int binIndex] { get; }
    }
}
