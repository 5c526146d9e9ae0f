/*
 * Copies one value into a named public property by reflection, skipping database nulls so the
 * property keeps its current value.
 */
using System;
using DiscoveryService.Framework;

namespace DiscoveryService.Common
{
    public class Reflection
    {
        public void FillObjectWithProperty(ref Object objectTo,String propertyName, Object propertyValue)
        {
            Type ControlType = objectTo.GetType();
          
            if (propertyValue != System.DBNull.Value)
            {
                ControlType.GetProperty(propertyName).SetValue(objectTo, propertyValue, null);
            }
        }
    }
}
