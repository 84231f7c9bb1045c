// The host's part: starts the plug-in as BepInEx does in a running game, plays a few steps and prints what a player sees.
using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using TMPro;
using UnityEngine;

// LoadPlugin takes the first plug-in class in EvsaNex.dll, beside the program, adds it to a new
// GameObject named by its GUID and registers it; a refused plug-in comes back as null.
var plugin = Chainloader.LoadPlugin(Path.Combine(AppContext.BaseDirectory, "EvsaNex.dll"));
Console.WriteLine($"Loaded: {plugin.Info.Metadata.Name} {plugin.Info.Metadata.Version}");

var player = Game.OpenWorld(new Vector3(0, 0, -4));
var scene = ZNetScene.instance;
var sign = player.PlacePiece(scene.GetPrefab("sign").GetComponent<Piece>(), Vector3.zero, Quaternion.identity).GetComponent<Sign>();
var chest = player.PlacePiece(scene.GetPrefab("piece_chest_wood").GetComponent<Piece>(), new Vector3(6, 0, 2), Quaternion.identity);
player.PlacePiece(scene.GetPrefab("wood_stack").GetComponent<Piece>(), new Vector3(-5, 0, 3), Quaternion.identity);
var wood = ObjectDB.instance.GetItemPrefab("Wood");
chest.GetComponent<Container>().GetInventory().AddItem(wood, 25);
player.GetInventory().AddItem(wood, 1);
StandIn.RunFrame();
Console.WriteLine("Chest holds 25 Wood, a wood_stack stands beside it; the player uses Wood on the sign.");

sign.UseItem(player, player.GetInventory().GetAllItems().First());
StandIn.RunFrame();
// Find looks only at direct children, so the count label is reached in two steps: first the
// EvsaNex child, then its Text child.
var count = sign.transform.Find("EvsaNex").Find("Text").GetComponent<TextMeshProUGUI>();
Console.WriteLine($"Sign text: {sign.m_textWidget.text.Replace("\n", " | ")}");
Console.WriteLine($"Sign count: {count.text}");
Console.WriteLine($"Hover text: {sign.GetHoverText().Replace("\n", " | ")}");

// No frame runs between this change and the read below, so the printed count is what the label
// holds straight after the inventory changes.
chest.GetComponent<Container>().GetInventory().AddItem(wood, 10);
Console.WriteLine($"After adding 10 Wood to the chest, sign count: {count.text}");

sign.Interact(player, false, false);
StandIn.RunFrame();
var message = MessageHud.instance.m_messages.Last();
Console.WriteLine($"Message ({message.type}): {message.text} x{message.amount}");
Console.WriteLine($"Highlighted: {string.Join(", ", Zen.Lib.Highlight.Selected.Select(p => $"{p.name} at {p.transform.position}"))}");
Console.WriteLine($"Player looks toward: {player.GetLookDir()}");

// Destroy only queues the plug-in's GameObject; the frame run after it carries out the teardown
// before the signs are counted.
UnityEngine.Object.Destroy(plugin.gameObject);
StandIn.RunFrame();
// FindObjectsOfTypeAll also returns prefab and inactive signs, and a missing child counts as
// false, so this counts every undestroyed sign still holding an EvsaNex child.
Console.WriteLine($"Quit: plug-in unloaded, sign layouts left: {Resources.FindObjectsOfTypeAll<Sign>().Count(s => s.transform.Find("EvsaNex"))}");
