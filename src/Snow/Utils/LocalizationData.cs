/*
 * Serializable key and value pairs, grouped under one array for serialization.
 */
using System;

namespace Snow.Utils
{
    [Serializable]
    public class LocalizationData
    {
        public LocalizationItem[] items;
    }

    [Serializable]
    public class LocalizationItem
    {
        public string key;
        public string value;
    }
}
