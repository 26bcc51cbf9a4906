/*
 * Declares the Guid ID and Name that a session filter exposes.
 */
using System;

namespace GaldaVio.Data
{
    public interface ISessionFilter
    {
        Guid ID { get; }
        string Name { get; }
    }
}
