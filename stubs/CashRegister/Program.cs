// Example host: does the cash-register program's part (it creates the COM class DCLink) for one
// exchange. Usage: CashRegister.exe <operation code> [amount] [currency code]
using System;
using DualConnector;

static class Program
{
    static int Main(string[] args)
    {
        ISAPacket request = new SAPacket { OperationCode = int.Parse(args[0]) };
        if (args.Length > 1) request.Amount = args[1];
        if (args.Length > 2) request.CurrencyCode = args[2];
        ISAPacket response = new SAPacket();

        var link = new DCLink();
        link.InitResources();
        if (link.ErrorCode == 0)
        {
            link.Exchange(ref request, ref response, 60000);
        }
        Console.WriteLine("ErrorCode: {0} {1}", link.ErrorCode, link.ErrorDescription);
        link.FreeResources();

        foreach (var property in typeof(ISAPacket).GetProperties())
        {
            var value = property.GetValue(response);
            if (value != null && !Equals(value, SAPacket.INT_DUMMY))
                Console.WriteLine("{0}: {1}", property.Name, value);
        }
        foreach (var field in ((SAPacket)response).GetFields())
            Console.WriteLine("field {0}: {1}", field.id, field.value);
        return link.ErrorCode;
    }
}
