using System;
using System.IO;
using PRIRORA.TermMan;

// Echoes a line of its own and each line of standard input to the console and to the log file
// named by the first argument, until a line "exit".
using var log = new StreamWriter(args[0]);
var output = new MultiWriter("Example output", Console.Out, log);
var own = new WriteableReader();
foreach (var chr in "hello\n") {
    own.Push(chr);
}
var input = new MultiReader(own, Console.In);
string line;
while ((line = input.ReadLine()) != "exit") {
    output.WriteLine(line);
}
output.WaitForOutputToBeWritten(2000);
