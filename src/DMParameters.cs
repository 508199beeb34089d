/*
 * Declares four fixed GUIDs and the name of a shared parameters text file as static members, so
 * every caller uses the same identifiers and file name.
 */
using System;

namespace ZallaNix
{
    class DMParameters
    {
        public static Guid ABIM_Flow = new Guid("A606454E-0327-4B8B-8AC7-B0C066592AE8");
        public static Guid ABIM_FlowLabel = new Guid("62FDE1C3-0490-4F70-9D4A-92D81C4596B1");
        public static Guid ABIM_FlowStep1Label = new Guid("F917234E-4CAB-4B96-8D7E-127F3173131C");
        public static Guid ABIM_FlowStep2Label = new Guid("415D15B9-6892-43D2-A135-DD3A65952F86");

        public const string SharedParametersFilename = "AquaBIM Shared Parameters.txt";
    }
}
