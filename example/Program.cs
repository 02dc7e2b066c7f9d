// Does the host's part: loads the plug-in with a registry, then asks it about the processes typed as "<process name> <process id>".
using System;
using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.Socket;

// Reads standard input until it ends and, for each valid "name id" line, prints the document and
// the status that the plug-in's registered services report. ServiceRegistry.Resolve indexes its
// dictionary directly, so either lookup throws if no instance was registered under exactly that
// interface type.
var registry = new ServiceRegistry();
new PluginRegistrator(registry);
var documents = registry.Resolve<IDocumentRetreiver>();
var statuses = registry.Resolve<IApplicationStatusProvider>();

string line;
while ((line = Console.ReadLine()) != null)
{
    var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // RemoveEmptyEntries lets repeated spaces pass, so "chrome   1234" is accepted, while "chrome"
    // or "chrome abc" gets the usage hint.
    if (parts.Length != 2 || !int.TryParse(parts[1], out var processId))
    {
        Console.WriteLine("Type: <process name> <process id>");
        continue;
    }

    var document = documents.GetDocument(new ApplicationInfo { ProcessName = parts[0], ProcessId = processId });
    Console.WriteLine(document == null
        ? "No document"
        : $"Document: {document.DocumentName}, group: {document.DocumentGroupName}, type: {document.DocumentType}, title: {document.Title}");
    Console.WriteLine(statuses.GetApplicationStatus(new ActiveProcess { ProcessName = parts[0], ProcessId = processId }, IntPtr.Zero));
}
