using System;
using System.Text;
using EricWrapper;

namespace Example
{
    /// <summary>003: checks a tax number and validates a small data set through the tax-filing library.</summary>
    public static class EricWrapperExample
    {
        public static void Run()
        {
            var operation = new EricOperation(new Eric(), "2023");
            operation.Validate(new StringBuilder("<Elster><DatenTeil><Bilanz/></DatenTeil></Elster>"));
            Console.WriteLine("Tax library (003): tax number 2613081508150 valid: {0}, data set valid: {1}",
                operation.IsPruefeSteuernummer("2613081508150"), operation.VerificationSucceed);
        }
    }
}
