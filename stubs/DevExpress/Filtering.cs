// Stand-in for DevExpress.Data.Filtering (not served here): the one criteria form the engine writes, "Property = value".
namespace DevExpress.Data.Filtering
{
    public abstract class CriteriaOperator
    {
        /// <summary>
        /// This stub reads only "Name = value" with an integer or a single-quoted string;
        /// DevExpress parses its full criteria language.
        /// </summary>
        public static CriteriaOperator Parse(string criteria)
        {
            if (string.IsNullOrEmpty(criteria))
                return null;

            string[] parts = criteria.Split(new[] { '=' }, 2);
            string value = parts[1].Trim();
            int number;
            if (int.TryParse(value, out number))
                return new BinaryOperator(parts[0].Trim(), number);
            return new BinaryOperator(parts[0].Trim(), value.Substring(1, value.Length - 2).Replace("''", "'"));
        }
    }

    public class BinaryOperator : CriteriaOperator
    {
        internal string PropertyName;
        internal object Value;

        public BinaryOperator(string propertyName, object value)
        {
            PropertyName = propertyName;
            Value = value;
        }
    }
}
