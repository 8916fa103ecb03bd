/*
 * Lists animation playback modes with explicit values from 0 to 2.
 */
using UnityEngine;
using QuareVia;

namespace SpriteTile {
public enum AnimType { Loop = 0, Reverse=1, PingPong=2 };
}
