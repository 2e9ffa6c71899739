/*
 * Holds three static readonly byte values named for start, stop and erase-done conditions, shared
 * within this assembly without needing an instance.
 */
using System;

namespace ThyroServiceLibrary.Management
{
    class GlobalConstant
    {
        public static readonly byte  START_CONDITION = 240;
        public static readonly byte  STOP_CONDITION = 15;
        public static readonly byte ERASE_DONE = 24;

        public GlobalConstant()
        {
        }
    }
}
