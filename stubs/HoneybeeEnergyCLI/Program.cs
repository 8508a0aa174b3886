// Stand-in for the simulation tools' command-line program (honeybee-energy), which is not installed here. It does what
// the HoneybeeSchema stand-in can: `validate model <file> --json` reads the file as a model, checks its identifiers,
// geometry and rooms, and writes the validation report as JSON. Every other command reports that it is not available.
// Plain replacement, see README.
using HoneybeeSchema;
using System;
using System.IO;
using System.Linq;

namespace HoneybeeEnergyCLI
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3 || args[0] != "validate" || args[1] != "model")
            {
                Console.Error.WriteLine($"'{string.Join(" ", args.Take(2))}' is not available in this stand-in of the simulation tools.");
                return 1;
            }

            ValidationReport report;
            try
            {
                var errors = Model.FromJson(File.ReadAllText(args[2])).CollectErrors();
                report = new ValidationReport(errors.Count == 0, errors);
            }
            catch (Exception e)
            {
                report = new ValidationReport(false, fatalError: $"The file is not a valid model: {e.Message}");
            }
            Console.Write(report.ToJson());
            return 0;
        }
    }
}
