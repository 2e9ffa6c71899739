using System.Collections.Generic;

using ThyroServiceLibrary.Data;

namespace ThyroServiceLibrary.Management.Model
{
    /// @brief Telegramm zum Lesen von Aktualwerten (ein Parameter oder ein ganzer Parameterblock).
    public struct ActualValuesTelegram
    {
        /// Link auf den Parameter bzw. den Parameterblock
        public Link oLink;
        /// Positionen der Aktualwerte im Parameterblock
        public List<int> listPos;
        /// Position des ersten Werts im Datensatz
        public int nDataSetPos;
        /// Anzahl der Parameter im Parameterblock
        public int unAssemblyParamCount;
    }
}
