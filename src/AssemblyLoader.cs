/*
 * Resolves assemblies the runtime fails to find by first returning an already loaded assembly with
 * the same simple name and culture, then loading one from a manifest resource of the executing
 * assembly. Attach hooks ResolveAssembly to the current AppDomain's AssemblyResolve event, so
 * resolution happens only for loads that fail after that call. The static constructor fills the
 * name-to-resource map that ReadFromEmbeddedResources consults. Names that nothing can satisfy are
 * remembered in nullCache, and later requests for them get null without another search.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;

namespace Costura
{
    internal static class AssemblyLoader
    {
        /// <summary>
        /// Keyed by the full requested display name. The concurrent type lets resolve events raised
        /// on different threads check and add entries without corrupting it.
        /// </summary>
        private static readonly ConcurrentDictionary<string, bool> nullCache = new ConcurrentDictionary<string, bool>();
        /// <summary>
        /// Keys are lowercase simple names, prefixed with the culture name for satellite
        /// assemblies. Values are resource names, and a ".zip" suffix makes LoadStream inflate the
        /// resource.
        /// </summary>
        private static readonly Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        /// <summary>
        /// Uses the same keys as assemblyNames. Nothing here adds to it, so symbol lookups find no
        /// entry and assemblies load without symbols.
        /// </summary>
        private static readonly Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        /// <summary>
        /// Runs before any static member is used, so the map is full before the first resolve.
        /// Dictionary.Add throws on a duplicate key.
        /// </summary>
        static AssemblyLoader()
        {
            assemblyNames.Add("common", "costura.common.dll.zip");
            assemblyNames.Add("fwd.lidgren", "costura.fwd.lidgren.dll.zip");
            assemblyNames.Add("fwd.p2p", "costura.fwd.p2p.dll.zip");
            assemblyNames.Add("fwd.rollback", "costura.fwd.rollback.dll.zip");
            assemblyNames.Add("fwd.rollback.input", "costura.fwd.rollback.input.dll.zip");
            assemblyNames.Add("galaxycsharp", "costura.galaxycsharp.dll.zip");
            assemblyNames.Add("networkxna", "costura.networkxna.dll.zip");
            assemblyNames.Add("nlog", "costura.nlog.dll.zip");
            assemblyNames.Add("pixel3d", "costura.pixel3d.dll.zip");
            assemblyNames.Add("rcruengine", "costura.rcruengine.dll.zip");
            assemblyNames.Add("serialization", "costura.serialization.dll.zip");
            assemblyNames.Add("serializexnatypes", "costura.serializexnatypes.dll.zip");
            assemblyNames.Add("steamworks.net", "costura.steamworks.net.dll.zip");
            assemblyNames.Add("yamldotnet", "costura.yamldotnet.dll.zip");
        }

        public static void Attach()
        {
            // Each call adds another handler, and the handler passes on only the requested display
            // name.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) => ResolveAssembly(e.Name);
        }

        private static string CultureToString(System.Globalization.CultureInfo culture)
        {
            // Treats a null culture as an empty name, so it compares equal to the invariant
            // culture, whose Name is also empty.
            if (culture == null)
                return "";

            return culture.Name;
        }

        /// <summary>
        /// Version and public key token are ignored. The first loaded assembly whose simple name
        /// and culture match wins, even if its version differs from the request.
        /// </summary>
        private static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentAssemblies = AppDomain.CurrentDomain.GetAssemblies();

            foreach (var currentAssembly in currentAssemblies)
            {
                var assemblyName = currentAssembly.GetName();

                if (string.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) &&
                    string.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    return currentAssembly;
                }
            }

            return null;
        }

        private static void CopyTo(Stream source, Stream destination)
        {
            var buffer = new byte[81920];
            int read;

            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
                destination.Write(buffer, 0, read);
        }

        /// <summary>
        /// A ".zip" resource is inflated fully into memory and rewound to position 0, because a
        /// DeflateStream has no Length and ReadStream needs one. Any other name returns the
        /// resource stream itself.
        /// </summary>
        private static Stream LoadStream(string fullname)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();

            if (fullname.EndsWith(".zip"))
            {
                using (var stream = executingAssembly.GetManifestResourceStream(fullname))
                using (var deflateStream = new DeflateStream(stream, CompressionMode.Decompress))
                {
                    // This stream is created outside the usings, so it stays open after the
                    // resource and deflate streams are disposed. The caller owns it.
                    var memStream = new MemoryStream();
                    CopyTo(deflateStream, memStream);
                    memStream.Position = 0;

                    return memStream;
                }
            }

            return executingAssembly.GetManifestResourceStream(fullname);
        }

        private static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string resourceName;

            // An unmapped name yields null, the same result as a missing stream, so callers handle
            // both cases alike.
            if (resourceNames.TryGetValue(name, out resourceName))
            {
                return LoadStream(resourceName);
            }

            return null;
        }

        private static byte[] ReadStream(Stream stream)
        {
            // The buffer is sized from Length, so the stream must report its length, as the
            // MemoryStream from LoadStream does.
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        private static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            // Builds the map key. For example, "Common, Culture=de" becomes "de.common", and a
            // culture-neutral request becomes just "common".
            var assemblyName = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                assemblyName = string.Format("{0}.{1}", requestedAssemblyName.CultureInfo.Name, assemblyName);
            }

            byte[] assemblyData;

            using (var assemblyStream = LoadStream(assemblyNames, assemblyName))
            {
                if (assemblyStream == null)
                    return null;

                assemblyData = ReadStream(assemblyStream);
            }

            // Symbols are optional. When they are found, they are loaded together with the
            // assembly bytes.
            using (var symbolsStream = LoadStream(symbolNames, assemblyName))
            {
                if (symbolsStream != null)
                {
                    var symbolsData = ReadStream(symbolsStream);
                    return Assembly.Load(assemblyData, symbolsData);
                }
            }

            return Assembly.Load(assemblyData);
        }

        /// <summary>
        /// Lookup order: the failure cache, then loaded assemblies, then embedded resources, then a
        /// plain load for retargetable names only.
        /// </summary>
        public static Assembly ResolveAssembly(string assemblyName)
        {
            if (nullCache.ContainsKey(assemblyName))
                return null;

            var requestedAssemblyName = new AssemblyName(assemblyName);

            var assembly = ReadExistingAssembly(requestedAssemblyName);

            if (assembly != null)
                return assembly;

            assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedAssemblyName);

            if (assembly == null)
            {
                // The name is cached before the fallback load. If Assembly.Load raises
                // AssemblyResolve again for the same name, the nested call returns null at once
                // instead of recursing.
                nullCache.TryAdd(assemblyName, true);

                // The equality test is true only when Retargetable is the sole flag set.
                if (requestedAssemblyName.Flags == AssemblyNameFlags.Retargetable)
                {
                    assembly = Assembly.Load(requestedAssemblyName);
                }
            }

            return assembly;
        }
    }
}
