namespace Mode
{
    public class CheckResult
    {
        public enum CheckType
        {
            IsVIP,
            IsBanground
        }
    }
}
