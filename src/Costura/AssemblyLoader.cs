/*
 * Resolves assemblies the runtime cannot find by serving them from the executing assembly's
 * manifest resources. Attach hooks ResolveAssembly to the current AppDomain's AssemblyResolve
 * event. Each request first reuses an already loaded assembly with the same simple name and
 * culture. Failing that, it looks up a lowercased, culture-prefixed key in assemblyNames, inflates
 * the resource if its name ends in .zip, and loads the bytes with Assembly.Load. Names that fail
 * both steps are recorded in nullCache, so later requests for the same string return null at once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Costura
{
    internal static class AssemblyLoader
    {
        /// <summary>
        /// Keyed by the request string exactly as ResolveAssembly receives it, so the same assembly
        /// asked for with a different version string gets its own entry.
        /// </summary>
        static readonly Dictionary<string, bool> nullCache = new Dictionary<string, bool>();
        /// <summary>
        /// Maps the key built in ReadFromEmbeddedResources to a resource name; a .zip suffix marks
        /// a deflate-compressed resource.
        /// </summary>
        static readonly Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        static readonly Dictionary<string, string> symbolNames = new Dictionary<string, string>();


        static AssemblyLoader()
        {
            assemblyNames.Add("crypto", "costura.crypto.dll.zip");
            assemblyNames.Add("nlog", "costura.nlog.dll.zip");
            assemblyNames.Add("portable.licensing", "costura.portable.licensing.dll.zip");
        }

        /// <summary>
        /// A null culture and the invariant culture both give the empty string, so a neutral
        /// request matches a neutral loaded assembly either way.
        /// </summary>
        static string CultureToString(CultureInfo culture)
        {
            if (culture == null)
            {
                return "";
            }
            return culture.Name;
        }

        /// <summary>
        /// Only the simple name and culture are compared, case-insensitively, so a loaded assembly
        /// of any version or public key satisfies the request; the first match in GetAssemblies
        /// order wins.
        /// </summary>
        static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentDomain = AppDomain.CurrentDomain;
            var assemblies = currentDomain.GetAssemblies();

            foreach (var assembly in assemblies)
            {
                var assemblyName = assembly.GetName();
                if (string.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) && string.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    return assembly;
                }
            }

            return null;
        }

        static void CopyTo(Stream source, Stream destination)
        {
            var buffer = new byte[81920];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// DeflateStream cannot report Length, so compressed resources are inflated into a
        /// MemoryStream rewound to 0, which ReadStream can size.
        /// </summary>
        static Stream LoadStream(string fullname)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();
            if (fullname.EndsWith(".zip"))
            {
                using (var stream = executingAssembly.GetManifestResourceStream(fullname))
                using (var deflateStream = new DeflateStream(stream, CompressionMode.Decompress))
                {
                    var memStream = new MemoryStream();
                    CopyTo(deflateStream, memStream);
                    memStream.Position = 0;

                    return memStream;
                }
            }

            return executingAssembly.GetManifestResourceStream(fullname);
        }

        static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string resourceName;
            if (resourceNames.TryGetValue(name, out resourceName))
            {
                return LoadStream(resourceName);
            }

            return null;
        }

        static byte[] ReadStream(Stream stream)
        {
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            // A request named NLog with culture de gives the key de.nlog, while a neutral request
            // gives nlog, which matches the table.
            var assemblyName = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                assemblyName = string.Format("{0}.{1}", requestedAssemblyName.CultureInfo.Name, assemblyName);
            }

            byte[] assemblyData;
            using (var stream = LoadStream(assemblyNames, assemblyName))
            {
                if (stream == null)
                {
                    return null;
                }
                assemblyData = ReadStream(stream);
            }
            using (var stream = LoadStream(symbolNames, assemblyName))
            {
                return stream != null ? Assembly.Load(assemblyData, ReadStream(stream)) : Assembly.Load(assemblyData);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Assembly ResolveAssembly(string assemblyName)
        {
            // A name already known to be unresolvable skips both the AppDomain scan and the
            // resource lookup.
            lock (nullCache)
            if (nullCache.ContainsKey(assemblyName))
            {
                return null;
            }
            var requestedAssemblyName = new AssemblyName(assemblyName);
            var existingAssembly = ReadExistingAssembly(requestedAssemblyName);
            if (existingAssembly != null)
            {
                return existingAssembly;
            }

            var loadFromEmbeddedResources = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedAssemblyName);
            if (loadFromEmbeddedResources == null)
            {
                // The miss is cached before the Retargetable fallback, so that fallback runs once
                // per name and later requests get null.
                lock (nullCache)
                    nullCache[assemblyName] = true;
                if (requestedAssemblyName.Flags == AssemblyNameFlags.Retargetable)
                {
                    return Assembly.Load(requestedAssemblyName);
                }
            }

            return loadFromEmbeddedResources;
        }

        public static void Attach()
        {
            // Each call adds another handler, and each handler passes e.Name, the requested
            // display name.
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                return ResolveAssembly(e.Name);
            };
        }
    }
}
