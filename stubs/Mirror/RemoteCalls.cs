// The Mirror stand-in's weaver (not a Mirror name): Harmony prefixes on the [Command], [ClientRpc] and [TargetRpc] methods of the game's NetworkBehaviours send the call to where it runs – a client's command to the server, the server's RPCs to the clients – and skip the original where it does not run; the other side calls the method with the arguments.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace Mirror
{
    internal static class RemoteCalls
    {
        static readonly Harmony harmony = new Harmony("StandIn.Mirror.RemoteCalls");
        static readonly HashSet<Assembly> patched = new HashSet<Assembly>();
        // The patched methods by "Type.Method", as their messages name them.
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        // The call that a received message makes, which the prefix lets through once.
        static MethodBase arrived;

        // Patches the remote-call methods of the loaded assemblies that use the stand-in (once each).
        internal static void Patch()
        {
            var prefix = new HarmonyMethod(typeof(RemoteCalls).GetMethod(nameof(Prefix), BindingFlags.Static | BindingFlags.NonPublic));
            string stubs = typeof(RemoteCalls).Assembly.GetName().Name;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!patched.Add(assembly) || assembly.IsDynamic || !assembly.GetReferencedAssemblies().Any(a => a.Name == stubs)) continue;
                foreach (Type type in assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(NetworkBehaviour))))
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (method.IsDefined(typeof(CommandAttribute)) || method.IsDefined(typeof(ClientRpcAttribute)) || method.IsDefined(typeof(TargetRpcAttribute)))
                        {
                            methods[Name(method)] = method;
                            harmony.Patch(method, prefix);
                        }
            }
        }

        static string Name(MethodBase method) => method.DeclaringType.FullName + "." + method.Name;

        // True runs the original here.
        static bool Prefix(object __instance, MethodBase __originalMethod, object[] __args)
        {
            if (ReferenceEquals(arrived, __originalMethod)) { arrived = null; return true; }
            var nb = (NetworkBehaviour)__instance;
            if (__originalMethod.GetCustomAttribute<CommandAttribute>() is CommandAttribute command) return Command(nb, __originalMethod, __args, command);
            // Offline, an RPC is a plain call.
            if (!NetworkServer.active)
            {
                if (!NetworkClient.active) return true;
                Debug.LogError("RPC Function " + __originalMethod.Name + " called on Client.");
                return false;
            }
            if (__originalMethod.GetCustomAttribute<ClientRpcAttribute>() is ClientRpcAttribute rpc)
            {
                NetworkConnection owner = nb.connectionToClient;
                if (nb.netId != 0)
                {
                    NetworkWriter message = Message(MessageType.Rpc, nb, __originalMethod, __args);
                    foreach (NetworkConnectionToClient conn in NetworkServer.ReadyConnections())
                        if (!(rpc.excludeOwner && conn == owner)) conn.Send(message, rpc.channel);
                }
                // The host's own client runs it here.
                return !(rpc.excludeOwner && owner is ULocalConnectionToClient);
            }
            var target = __args.Length > 0 && __args[0] is NetworkConnection given ? given : nb.connectionToClient;
            if (target == null) { Debug.LogError("TargetRPC " + __originalMethod.Name + " was called on " + nb.name + " when there was no connection to client."); return false; }
            if (target is ULocalConnectionToClient) return true;
            target.Send(Message(MessageType.Rpc, nb, __originalMethod, __args), __originalMethod.GetCustomAttribute<TargetRpcAttribute>().channel);
            return false;
        }

        // On the server (the host) a command runs at once; a client sends it, with Mirror's checks.
        static bool Command(NetworkBehaviour nb, MethodBase method, object[] args, CommandAttribute command)
        {
            if (NetworkServer.active || !NetworkClient.active) return true;
            if (!ClientScene.ready || ClientScene.readyConnection == null) { Debug.LogError("Send command attempted while NetworkClient is not ready."); return false; }
            if (!command.ignoreAuthority && !nb.hasAuthority) { Debug.LogWarning("Trying to send command for object without authority. " + Name(method)); return false; }
            ClientScene.readyConnection.Send(Message(MessageType.Command, nb, method, args), command.channel);
            return false;
        }

        // The object, the behaviour's place on it, the method and its arguments (a TargetRpc's connection stays behind).
        static NetworkWriter Message(MessageType type, NetworkBehaviour nb, MethodBase method, object[] args)
        {
            var message = new NetworkWriter(type);
            message.Write(nb.netId);
            message.Write(Array.IndexOf(nb.netIdentity.NetworkBehaviours, nb));
            message.Write(Name(method));
            ParameterInfo[] parameters = method.GetParameters();
            for (int i = 0; i < parameters.Length; i++)
                if (!typeof(NetworkConnection).IsAssignableFrom(parameters[i].ParameterType)) message.Write(args[i], parameters[i].ParameterType);
            return message;
        }

        // A command from a client (the server checks that the client owns the object unless the command ignores
        // authority) or an RPC from the server: the method is called with the arguments sent.
        internal static void Receive(NetworkReader reader, NetworkConnection sender)
        {
            uint netId = reader.Read<uint>();
            int index = reader.Read<int>();
            string name = reader.Read<string>();
            if (!NetworkIdentity.spawned.TryGetValue(netId, out NetworkIdentity identity) || identity == null || index < 0 || index >= identity.NetworkBehaviours.Length || !methods.TryGetValue(name, out MethodInfo method))
            {
                Debug.LogWarning("Could not find target object with netId:" + netId + " for " + name);
                return;
            }
            CommandAttribute command = method.GetCustomAttribute<CommandAttribute>();
            if (command != null && !command.ignoreAuthority && identity.connectionToClient != sender)
            {
                Debug.LogWarning("Command for object without authority [netId=" + netId + "]");
                return;
            }
            object[] args = method.GetParameters().Select(p => typeof(NetworkConnection).IsAssignableFrom(p.ParameterType) ? sender ?? NetworkClient.connection : reader.Read(p.ParameterType)).ToArray();
            arrived = command == null ? method : null;
            try { method.Invoke(identity.NetworkBehaviours[index], args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            finally { arrived = null; }
        }
    }
}
