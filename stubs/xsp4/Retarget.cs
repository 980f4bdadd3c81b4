// Part of the xsp4 stand-in (see xsp4.sh): writes a copy of Debian's xsp4.exe whose references to the TLS
// types of Mono.Security name the assembly MonoSecurityTls (MonoSecurityTls.cs) instead, with no strong name
// (so that Mono loads this copy, not the one of its GAC, in the domains that xsp4 makes).
//   mono Retarget.exe /usr/lib/mono/4.5/xsp4.exe <site>/bin/xsp4.exe
using Mono.Cecil;

class Retarget
{
    static void Main(string[] args)
    {
        ModuleDefinition module = ModuleDefinition.ReadModule(args[0]);
        AssemblyNameReference tls = new AssemblyNameReference("MonoSecurityTls", new System.Version(4, 0, 0, 0));
        module.AssemblyReferences.Add(tls);
        foreach (TypeReference type in module.GetTypeReferences())
            if (type.Namespace == "Mono.Security.Protocol.Tls")
                type.Scope = tls;
        module.Assembly.Name.PublicKey = null;
        module.Attributes &= ~ModuleAttributes.StrongNameSigned;
        module.Write(args[1]);
    }
}
