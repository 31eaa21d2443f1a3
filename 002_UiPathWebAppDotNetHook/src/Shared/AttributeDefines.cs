namespace UiPath.Code.Shared.AttributeDefines
{
    /// <summary>
    /// The value a selector gives an attribute; '*' stands for any run of characters.
    /// </summary>
    public class SelectorAttrValue
    {
        public SelectorAttrValue(string value)
        {
            Value = value;
        }

        public string Value { get; set; }
    }

    /// <summary>
    /// Summary of the attribute match scores of one element.
    /// </summary>
    public class DoubleSummaryStatisticsData
    {
        public DoubleSummaryStatisticsData(double sum, uint count, double min, double max, double average)
        {
            Sum = sum;
            Count = count;
            Min = min;
            Max = max;
            Average = average;
        }

        public double Sum { get; set; }
        public uint Count { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public double Average { get; set; }
    }
}
