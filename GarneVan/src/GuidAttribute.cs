/*
 * Declares an internal GuidAttribute that takes no arguments and holds no data.
 */
using System;

namespace GarneVan
{
    internal class GuidAttribute : Attribute
    {
        public GuidAttribute()
        {

        }
    }
}
