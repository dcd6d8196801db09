#!/usr/bin/env python3
"""Writes the placeholder content of ComedyNight/Content as MonoGame 3.8.3 DesktopGL binaries
(uncompressed .xnb version 5, MGFX 10 for OpenGL, XACT .xgs/.xwb/.xsb), in the layouts MonoGame's
own readers parse. Run: python3 make_content.py. The fonts come from MGCB instead: in this folder,
mgcb /@:Content.mgcb (builds ../Fonts/*.spritefont, DejaVu Sans)."""
import math, os, struct, zlib

ROOT = os.path.join(os.path.dirname(os.path.abspath(__file__)), '..')
R = 'Microsoft.Xna.Framework.Content.'


def P(fmt, *a):
    return struct.pack('<' + fmt, *a)


def s7(n):  # 7-bit encoded int (BinaryReader.Read7BitEncodedInt)
    b = b''
    while n >= 0x80:
        b += bytes([n & 0x7F | 0x80])
        n >>= 7
    return b + bytes([n])


def st(s):  # BinaryReader.ReadString
    s = s.encode()
    return s7(len(s)) + s


def write(name, data):
    path = os.path.join(ROOT, name)
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, 'wb') as f:
        f.write(data)


def xnb(name, readers, body, shared=0):
    data = s7(len(readers)) + b''.join(st(r) + P('i', 0) for r in readers) + s7(shared) + body
    write(name + '.xnb', b'XNBd' + bytes([5, 0]) + P('I', len(data) + 10) + data)


# Textures: one colour (premultiplied RGBA), SurfaceFormat.Color, one level.
def texture(name, w, h, rgba):
    xnb(name, [R + 'Texture2DReader'], s7(1) + P('5i', 0, w, h, 1, w * h * 4) + bytes(rgba) * (w * h))


W = (255, 255, 255, 255)
for name, w, h, c in [
        ('Menu/White', 16, 16, W), ('FENVOLOR/Pixel', 1, 1, W), ('Menu/Buttons/Button', 64, 64, W),
        ('Menu/Buttons/Laugh', 150, 64, (60, 170, 60, 255)), ('Menu/Buttons/Boo', 150, 64, (190, 50, 50, 255)),
        ('Menu/Buttons/EnableAudienceChat', 256, 64, (60, 110, 190, 255)),
        ('Menu/Buttons/DisableAudienceChat', 256, 64, (90, 90, 110, 255)),
        ('Menu/Buttons/ViewGamerCard', 60, 32, (60, 110, 190, 255)), ('Menu/Buttons/SendInvite', 60, 32, (60, 170, 60, 255)),
        ('Menu/chat_able', 32, 32, (60, 170, 60, 255)), ('Menu/chat_mute', 32, 32, (190, 50, 50, 255)),
        ('Menu/chat_talking', 32, 32, (230, 200, 40, 255)), ('Menu/Games/Next', 64, 64, W), ('Menu/Games/Previous', 64, 64, W),
        ('Scene/Club_Lightmap', 128, 128, W), ('Scene/Stage_Wood', 64, 64, (120, 85, 50, 255)),
        ('Scene/Stage_Carpet', 64, 64, (90, 25, 30, 255)), ('Scene/Stage_Wall', 64, 64, (40, 40, 55, 255)),
        ('Scene/Stage_Glass', 64, 64, (24, 24, 32, 40)), ('Scene/Spotlight', 64, 64, (80, 80, 80, 255))]:
    texture(name, w, h, c)
for i, g in enumerate(['myFishtank', 'Fireplace', 'myChristmas', 'Onslaught 2', 'AvatarDeathmatch', 'PelraTra']):
    texture('Menu/Games/' + g, 400, 225, (40 + 30 * i, 80, 200 - 25 * i, 255))
for q in ['myFishtank', 'Fireplace', 'myChristmas', 'Onslaught 2', 'AvatarDeathmatch', 'PelraTraStudio']:
    texture('QRCodes/' + q, 256, 256, W)


# Sounds: silent 8-bit mono PCM at 8 kHz (WAVEFORMATEX header, data, loop start/length, duration ms).
def sound(name, secs, rate=8000):
    n = int(secs * rate)
    fmt = P('HHIIHHH', 1, 1, rate, rate, 1, 8, 0)
    xnb('SFX/' + name, [R + 'SoundEffectReader'],
        s7(1) + P('i', len(fmt)) + fmt + P('i', n) + b'\x80' * n + P('3i', 0, n, int(secs * 1000)))


for name, secs in [('Menu', .25), ('swoosh', .25), ('Back', .25), ('VoiceTrial1', 8), ('Laugh/laugh3', 2),
                   ('Laugh/laugh4', 2), ('Laugh/laugh5', 2), ('Boo/1star', 2), ('Boo/Boo2', 2)]:
    sound(name, secs)

# Effect: MGFX 10, OpenGL profile. Matrices arrive as columns (EffectParameter transposes), so
# "v * mat4(c0..c3)" is XNA's v * M. Colour = Texture(uv0) * LightMap(uv1).
VS = b'''#ifdef GL_ES
precision highp float;
precision mediump int;
#endif
uniform vec4 vs_uniforms_vec4[13];
uniform vec4 posFixup;
attribute vec4 vs_v0;
attribute vec4 vs_v1;
attribute vec4 vs_v2;
varying vec4 vTexCoord0;
varying vec4 vTexCoord1;
#define M(i) mat4(vs_uniforms_vec4[i], vs_uniforms_vec4[i + 1], vs_uniforms_vec4[i + 2], vs_uniforms_vec4[i + 3])
void main()
{
	gl_Position = vs_v0 * M(0) * M(4) * M(8);
	vTexCoord0 = vs_v1;
	vTexCoord1 = vs_v2;
	gl_Position.y = gl_Position.y * posFixup.y;
	gl_Position.xy += posFixup.zw * gl_Position.ww;
	gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
'''
PS = b'''#ifdef GL_ES
precision mediump float;
precision mediump int;
#endif
uniform sampler2D ps_s0;
uniform sampler2D ps_s1;
varying vec4 vTexCoord0;
varying vec4 vTexCoord1;
void main()
{
	gl_FragColor = texture2D(ps_s0, vTexCoord0.xy) * texture2D(ps_s1, vTexCoord1.xy);
}
'''


def effect():
    # Parameters: class (2 Matrix, 1 Vector, 3 Object), type (3 Single, 7 Texture2D), rows, columns.
    params = [('World', 2, 3, 4, 4), ('View', 2, 3, 4, 4), ('Projection', 2, 3, 4, 4),
              ('LightDirection', 1, 3, 1, 3), ('Texture', 3, 7, 0, 0), ('LightMap', 3, 7, 0, 0)]
    b = P('i', 1) + st('vs_uniforms_vec4') + P('hi', 13 * 16, 4) + b''.join(P('iH', i, i * 64) for i in range(4))
    b += P('i', 2) + P('?i', True, len(VS)) + VS + bytes([0, 1, 0, 3])  # no samplers, cbuffer 0, 3 attributes
    for a, usage, index in [('vs_v0', 0, 0), ('vs_v1', 2, 0), ('vs_v2', 2, 1)]:  # POSITION0, TEXCOORD0, TEXCOORD1
        b += st(a) + bytes([usage, index]) + P('h', index)
    b += P('?i', False, len(PS)) + PS + bytes([2])
    for slot, param in [(0, 4), (1, 5)]:  # sampler type 2D, texture slot, sampler slot, no state, name, parameter
        b += bytes([0, slot, slot, 0]) + st('ps_s%d' % slot) + bytes([param])
    b += bytes([0, 0]) + P('i', len(params))
    for name, cls, typ, rows, cols in params:
        b += bytes([cls, typ]) + st(name) + st('') + P('i', 0) + bytes([rows, cols]) + P('2i', 0, 0)
        b += P('%df' % (rows * cols), *[0.0] * (rows * cols))
    b += P('i', 1) + st('DualTexture') + P('2i', 0, 1) + st('Pass1') + P('3i', 0, 0, 1) + bytes(3) + b'MGFX'
    fx = b'MGFX' + bytes([10, 0]) + P('I', zlib.crc32(b)) + b
    xnb('Effects/DualTexture', [R + 'EffectReader'], s7(1) + P('i', len(fx)) + fx)


effect()

# Models: one bone, one mesh; a part per texture, each a BasicEffect whose texture is an external
# reference. Vertices: POSITION0, NORMAL0, TEXCOORD0, TEXCOORD1 (40 bytes); 16-bit indices.
DECL = P('2i', 40, 4) + P('16i', 0, 2, 0, 0, 12, 2, 3, 0, 24, 1, 2, 0, 32, 1, 2, 1)


def quad(p, u, v):  # corners p, p+u, p+u+v, p+v; faces cross(v, u), clockwise seen from that side
    n = [v[1] * u[2] - v[2] * u[1], v[2] * u[0] - v[0] * u[2], v[0] * u[1] - v[1] * u[0]]
    n = [x / math.sqrt(sum(y * y for y in n)) for x in n]
    pts = [(p, 0, 0), ([p[i] + u[i] for i in range(3)], 1, 0),
           ([p[i] + u[i] + v[i] for i in range(3)], 1, 1), ([p[i] + v[i] for i in range(3)], 0, 1)]
    return [(q, n, (s, t)) for q, s, t in pts]


def model(name, parts):  # parts: [(texture reference, [quads])]
    verts, idx, body = b'', b'', b''
    pos = [q for _, qs in parts for qd in qs for q, _, _ in qd]
    lo = [min(q[i] for q in pos) for i in range(3)]
    hi = [max(q[i] for q in pos) for i in range(3)]
    c = [(lo[i] + hi[i]) / 2 for i in range(3)]
    radius = max(math.dist(c, q) for q in pos)
    nv = ni = 0
    for k, (tex, qs) in enumerate(parts):
        for j, qd in enumerate(qs):
            for q, n, uv in qd:
                verts += P('10f', *q, *n, *uv, *uv)
            idx += P('6H', *[4 * j + i for i in (0, 1, 2, 0, 2, 3)])
        body += P('4i', nv, 4 * len(qs), ni, 2 * len(qs)) + s7(0) + s7(1) + s7(2) + s7(3 + k)
        nv, ni = nv + 4 * len(qs), ni + 6 * len(qs)
    ident = P('16f', 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1)
    b = s7(1) + P('I', 1) + s7(2) + st(name.split('/')[-1]) + ident + bytes([0]) + P('I', 0)
    b += P('i', 1) + s7(2) + st(name.split('/')[-1]) + bytes([1]) + P('4f', *c, radius) + s7(0) + P('i', len(parts))
    b += body + bytes([1]) + s7(0)
    b += s7(3) + DECL + P('I', nv) + verts + s7(5) + P('?i', True, len(idx)) + idx
    for tex, _ in parts:  # texture, diffuse, emissive, specular, specular power, alpha, vertex colours
        b += s7(6) + st(tex) + P('11f', 1, 1, 1, 0, 0, 0, 0, 0, 0, 16, 1) + P('?', False)
    xnb(name, [R + 'ModelReader', R + 'StringReader', R + 'VertexBufferReader', R + 'VertexDeclarationReader',
               R + 'IndexBufferReader', R + 'BasicEffectReader'], b, 2 + len(parts))


model('Scene/Stage_mesh', [
    ('Stage_Wood', [quad((-3, 0, -2.5), (6, 0, 0), (0, 0, 2.8)), quad((-3, -0.7, 0.3), (0, 0.7, 0), (6, 0, 0))]),
    ('Stage_Carpet', [quad((-4, -0.7, 0.3), (8, 0, 0), (0, 0, 6))]),
    ('Stage_Wall', [quad((-3, 0, -2.5), (0, 3, 0), (6, 0, 0))])])
model('Scene/StageTransparent_mesh', [('Stage_Glass', [quad((-3, 0.002, -2.5), (6, 0, 0), (0, 0, 2.8))])])
model('ShadowPlane', [('Scene/Spotlight', [quad((-0.45, 0, 0.15), (0.9, 0, 0), (0, 0, 0.9))])])


# Avatar animations: the game's own layout (see CustomAvatarAnimationDataReader). The neck swings
# about one axis, the back (bones 1 and 4) a third as far; expressions stay neutral.
def rot(axis, a):
    c, s = math.cos(a), math.sin(a)
    return {'x': (1, 0, 0, 0, 0, c, s, 0, 0, -s, c, 0, 0, 0, 0, 1), 'y': (c, 0, -s, 0, 0, 1, 0, 0, s, 0, c, 0, 0, 0, 0, 1),
            'z': (c, s, 0, 0, -s, c, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1)}[axis]


for name, secs, axis, amp, swings in [('IdleSitting', 4, 'z', .05, 1), ('Idle1', 3, 'y', .15, 1), ('Idle2', 3, 'x', .1, 1),
                                      ('CheeringSitting', 2, 'z', .2, 2), ('ClappingSitting', 2, 'x', .1, 3),
                                      ('HeadShakeSitting', 2, 'y', .4, 2), ('ThumbsDownSitting', 2, 'x', .3, 1)]:
    length, n = int(secs * 10 ** 7), 4 * swings
    keys = []
    for k in range(n + 1):
        a = amp * math.sin(2 * math.pi * swings * k / n)
        keys += [P('iq', bone, length * k // n) + P('16f', *rot(axis, a / f)) for bone, f in [(1, 3), (4, 3), (9, 1)]]
    body = st(name) + P('q', length) + P('i', len(keys)) + b''.join(keys) + P('i', 1) + P('q5i', 0, 0, 0, 0, 0, 0)
    xnb('Avatars/' + name, ['CustomAvatarAnimation.CustomAvatarAnimationDataReader, ComedyNight'], s7(1) + body)

# XACT (read by Main from Content/Audio): categories Global, Default, Music; XACT's standard
# variables (flags: 1 public, 2 read-only, 4 per cue instance, 8 reserved; initial, min, max);
# a bank "Music" with one second of silent 16-bit mono PCM; cue "Music": one clip whose play-wave
# event loops for ever.
CATS = ['Global', 'Default', 'Music']
VARS = [('SpeedOfSound', 9, 343.5, 0, 1e6), ('Distance', 13, 0, 0, 1e6), ('DopplerPitchScalar', 13, 1, 0, 4),
        ('OrientationAngle', 13, 0, -180, 180), ('NumCueInstances', 15, 0, 0, 1024),
        ('AttackTime', 13, 0, 0, 80000), ('ReleaseTime', 13, 0, 0, 80000)]
names = b''.join(c.encode() + b'\0' for c in CATS)
variables = b''.join(P('B3f', *v[1:]) for v in VARS)
end = 77 + 10 * len(CATS) + len(names)
xgs = b'XGSF' + P('3H2IB7H', 0, 42, 0, 0, 0, 3, len(CATS), len(VARS), 0, 0, 0, 0, 0)
xgs += P('11I', 77, end, 0, 0, 0, 0, 77 + 10 * len(CATS), end + len(variables), 0, 0, 0)
for i, c in enumerate(CATS):  # max instances, fade in/out ms, flags, parent, volume 0 dB, visibility
    xgs += P('B2HBHBB', 255, 0, 0, 0, 0xFFFF if i == 0 else 0, 0xB4, 3 if c == 'Music' else 2)
write('Audio/ComedyNight.xgs', xgs + names + variables + b''.join(v[0].encode() + b'\0' for v in VARS))

rate = 22050
wave = bytes(2 * rate)
fmt = 0 | 1 << 2 | rate << 5 | 2 << 23 | 1 << 31  # PCM, mono, rate, block align 2, 16-bit
xwb = b'WBND' + P('2i', 46, 44) + P('10i', 52, 96, 148, 24, 0, 0, 0, 0, 172, len(wave))
xwb += P('2i', 0, 1) + b'Music'.ljust(64, b'\0') + P('4i', 24, 64, 4, 0) + bytes(8)
xwb += P('2I4i', rate << 4, fmt, 0, len(wave), 0, 0) + wave
write('Audio/Music.xwb', xwb)

xsb = b'SDBK' + P('3H2IB', 0, 43, 0, 0, 0, 3) + P('4HB3H', 1, 0, 0, 1, 1, 1, 6, 0)
xsb += P('10I', 144, 0xFFFFFFFF, 138, 0, 0xFFFFFFFF, 0, 74, 0, 0, 149)
xsb += b'Music'.ljust(64, b'\0') + b'Music\0' + P('BI', 0, 149)
xsb += P('BHBhBHB', 1, CATS.index('Music'), 0xB4, 0, 0, 0, 1) + P('BIHH', 0xB4, 168, 0, 0)  # complex sound, 1 clip
xsb += P('B', 1) + P('IH', 1, 0) + P('BBHBBHH', 0, 0, 0, 0, 255, 0, 0)  # play wave 0 of bank 0, loop 255
write('Audio/Music.xsb', xsb)
