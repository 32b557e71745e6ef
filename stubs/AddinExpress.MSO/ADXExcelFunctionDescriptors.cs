// Stand-in for Add-in Express's XLL function descriptors: plain components holding the values
// 136_MimebexPOADXXLL sets, so they can be added to a container. No Excel registers them here.
using System.ComponentModel;

namespace AddinExpress.MSO
{
    public class ADXExcelFunctionCategory : Component
    {
        public string CategoryName { get; set; }

        public List<ADXExcelFunctionDescriptor> FunctionDescriptors { get; } = new List<ADXExcelFunctionDescriptor>();
    }

    public class ADXExcelFunctionDescriptor : Component
    {
        public string FunctionName { get; set; }
        public string Description { get; set; }
        public bool IsHidden { get; set; }
        public string UnicodeName { get; set; }
        public string HelpTopicId { get; set; }
        public bool IsMacro { get; set; }
        public bool IsThreadSafe { get; set; }
        public bool IsVolatile { get; set; }

        public List<ADXExcelParameterDescriptor> ParameterDescriptors { get; } = new List<ADXExcelParameterDescriptor>();
    }

    public class ADXExcelParameterDescriptor : Component
    {
        public bool AcceptAsArray { get; set; }
        public string Description { get; set; }
        public string ParameterName { get; set; }
        public string UnicodeName { get; set; }
    }
}
