[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("zennoren.Tests")]
