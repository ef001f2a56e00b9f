/*
 * A scalar channel reading with an optional value, an optional color, an IsActual flag and an
 * optional time.
 */
using UnityEngine;

namespace TeldeTix.Data
{
    public interface IDataChannel : ITemporal
    {
        bool IsActual { get; }
        float? Data { get; }
        Color? Color { get; }
    }
}
