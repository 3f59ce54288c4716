/*
 * Exposes the library version as a compile-time constant.
 */
using System;

namespace SolmeTix.Maps.iOS.YandexMapKit
{
    public static class ProjectMetadata
    {
        public const string Version = "2.0.0";
    }
}
