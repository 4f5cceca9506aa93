/*
 * Generic source of a single event that carries the changed setting as type T.
 */
using System;

namespace CalsaTra.Service.Domain.Settings
{
    public interface ISettingChangedEventProducer<T>
    {
        event EventHandler<T> SettingChanged;
    }
}
