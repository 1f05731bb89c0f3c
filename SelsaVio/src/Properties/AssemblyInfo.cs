// The test project reads the DBVersion lists (internal).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
