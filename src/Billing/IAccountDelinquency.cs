namespace Welririx.Billing
{
    using Welririx.Core;

    /// <summary>
    /// One delinquency of an account: its milestone in its scheme and its hold
    /// </summary>
    public interface IAccountDelinquency
    {
        int AccountDelinquencyKey { get; set; }

        bool IsInHold { get; }

        Result LoadByKey();

        Result Increment();

        Result Decrement();

        Result EnableHold();

        Result DisableHold();
    }
}
