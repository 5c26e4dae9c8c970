#!/usr/bin/env python3
"""Writes stubs/SampleGame: two small .stuff archives that stand for the game's install.

An archive is an int32 entry count, then per entry int32 length, int32 name length and the name
with a 0 byte, then the entries' bytes back to back; all little-endian. Meshes (.gr2) are in the
Granny stand-in's plain layout (README.md); maps are 4x4 32-bit DDS files.
"""
import os
import struct


def stuff(path, entries):
    index = b''.join(struct.pack('<ii', len(data), len(name)) + name.encode() + b'\0' for name, data in entries)
    with open(path, 'wb') as f:
        f.write(struct.pack('<i', len(entries)) + index + b''.join(data for _, data in entries))


def dds(bgra, faces=1):
    pixel_format = struct.pack('<8I', 32, 0x41, 0, 32, 0xFF0000, 0xFF00, 0xFF, 0xFF000000)
    caps, caps2 = (0x1008, 0xFE00) if faces == 6 else (0x1000, 0)
    header = struct.pack('<7I', 124, 0x100F, 4, 4, 16, 0, 0) + b'\0' * 44 + pixel_format + struct.pack('<5I', caps, caps2, 0, 0, 0)
    return b'DDS ' + header + bytes(bgra) * 16 * faces


def gr2(points, groups, triangles):
    """A pyramid-like hull: each point gets an up normal, x tangent, z binormal and uv from x, z."""
    indices = [i for t in triangles for i in t]
    data = struct.pack('<3i', len(points), len(indices), len(groups))
    data += b''.join(struct.pack('<3i', *g) for g in groups)
    data += b''.join(struct.pack('<14f', x, y, z, 0, 1, 0, 1, 0, 0, 0, 0, 1, x, z) for x, y, z in points)
    return data + struct.pack('<%di' % len(indices), *indices)


def area(index, maps, parameters):
    lines = ['        -   type: "MeshArea"', '            index: %s' % index, '            effect:',
             '                type: "Effect"', '                resources:']
    for name, path in maps:
        lines += ['                -   name: "%s"' % name, '                    resourcePath: "res:/%s"' % path]
    lines.append('                parameters:' + ('' if parameters else ' []'))
    for name, values in parameters:
        lines.append('                -   name: "%s"' % name)
        lines += ['                    %s: %s' % kv for kv in values]
    return lines


def red(name, centre, radius, areas):
    lines = ['type: "Ship"', 'name: "%s"' % name, 'boundingSphereCenter: %s' % centre,
             'boundingSphereRadius: %s' % radius, 'highDetailMesh:', '    object:', '        type: "Mesh"',
             '        geometryResPath: "res:/dx9/model/ship/%s/%s.gr2"' % (name, name), '        opaqueAreas:']
    for a in areas:
        lines += a
    return ('\n'.join(lines) + '\n').encode()


ship = 'dx9/model/ship/%s/%s'
alpha = red('alpha', '[0.0, 1.0, 0.0]', '10.0', [
    area(0, [('DiffuseMap', ship % ('alpha', 'alpha_d.dds')), ('GlowNormalSpecularMap', ship % ('alpha', 'alpha_ngs.dds')),
             ('PgsMap', ship % ('alpha', 'alpha_pgs.dds'))],
         [('MaterialDiffuseColor', [('value', '[0.6, 0.5, 0.4, 1.0]')]), ('GlowColor', [('value', '[1.0,\n                        0.5, 0.0, 1.0]')])]),
    area(1, [('DiffuseMap', ship % ('alpha', 'alpha_d.dds'))],
         [('MaterialDiffuseColor', [('v1', '0.1'), ('v2', '0.2'), ('v3', '0.3'), ('v4', '1.0')])]),
])
beta = red('beta', '[0.0, 0.0, 0.0]', '5.0', [
    area(0, [('DiffuseMap', ship % ('beta', 'beta_d.dds')), ('GlowNormalSpecularMap', ship % ('beta', 'beta_ngs.dds'))], []),
])
pyramid = [(-1, 0, -1), (1, 0, -1), (1, 0, 1), (-1, 0, 1), (0, 2, 0)]
sides = [(0, 1, 4), (1, 2, 4), (2, 3, 4), (3, 0, 4), (0, 2, 1), (0, 3, 2)]

folder = os.path.join(os.path.dirname(os.path.abspath(__file__)), 'SampleGame')
os.makedirs(folder, exist_ok=True)
res = 'res\\dx9\\model\\ship\\%s\\%s'
stuff(os.path.join(folder, 'ships1.stuff'), [
    (res % ('alpha', 'alpha.red'), alpha),
    (res % ('alpha', 'alpha.gr2'), gr2(pyramid, [(0, 0, 4), (1, 4, 2)], sides)),
    (res % ('alpha', 'alpha_d.dds'), dds([40, 60, 90, 255])),
    (res % ('alpha', 'alpha_ngs.dds'), dds([128, 128, 255, 255])),
    (res % ('alpha', 'alpha_pgs.dds'), dds([0, 200, 200, 255])),
    ('readme.txt', b'Sample game folder for the model viewer.\n'),
])
stuff(os.path.join(folder, 'ships2.stuff'), [
    (res % ('beta', 'beta.red'), beta),
    (res % ('beta', 'beta.gr2'), gr2(pyramid[:4], [(0, 0, 2)], sides[4:])),
    (res % ('beta', 'beta_d.dds'), dds([90, 40, 40, 255])),
    (res % ('beta', 'beta_ngs.dds'), dds([128, 128, 255, 255])),
    ('res\\dx9\\texture\\universe\\stars_cube.dds', dds([20, 10, 10, 255], faces=6)),
])
