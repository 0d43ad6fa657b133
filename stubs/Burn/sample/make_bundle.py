#!/usr/bin/env python3
"""Makes the sample bundle Setup.exe: a small PE stub (built with Mono's mcs, so it carries a file
version) with a ".wixburn" section, then a UX container holding the Burn manifest and an attached
container holding the two MSI payloads from ../payloads, both MSZIP cabinets whose blocks share
their history, as Burn's own cabinets do. Run it from this folder: python3 make_bundle.py"""
import os, random, struct, subprocess, tempfile, uuid, zlib

HERE = os.path.dirname(os.path.abspath(__file__))
PAYLOADS = ["ToadForOracle_x64.msi", "SQLOptimizerForOracle_x64.msi"]
BLOCK = 32768


def make_payloads():
    """Stand-in MSI files: the compound-file signature, then text; the second spans three blocks."""
    random.seed(7)
    words = ["".join(random.choice("abcdefghijklmnop") for _ in range(7)) for _ in range(400)]
    for name, count in ((PAYLOADS[0], 300), (PAYLOADS[1], 12000)):
        text = " ".join(random.choice(words) for _ in range(count)).encode()
        with open(os.path.join(HERE, "..", "payloads", name), "wb") as f:
            f.write(b"\xd0\xcf\x11\xe0\xa1\xb1\x1a\xe1" + bytes(8) + name.encode() + b"\n" + text)


def cabinet(files):
    """One MSZIP folder; each block is compressed with the folder's previous 32 KiB as history."""
    data = b"".join(content for _, content in files)
    blocks, history = [], b""
    for start in range(0, len(data), BLOCK):
        chunk = data[start:start + BLOCK]
        if history:
            compressor = zlib.compressobj(9, zlib.DEFLATED, -15, zdict=history[-BLOCK:])
        else:
            compressor = zlib.compressobj(9, zlib.DEFLATED, -15)
        blocks.append((b"CK" + compressor.compress(chunk) + compressor.flush(), len(chunk)))
        history += chunk
    entries = b""
    offset = 0
    for name, content in files:
        entries += struct.pack("<IIHHHH", len(content), offset, 0, 0x5A21, 0, 0x20) + name.encode() + b"\0"
        offset += len(content)
    header_size, folder_size = 36, 8
    data_start = header_size + folder_size + len(entries)
    body = b"".join(struct.pack("<IHH", 0, len(b), n) + b for b, n in blocks)
    total = data_start + len(body)
    header = b"MSCF" + struct.pack("<IIIIIBBHHHHH", 0, total, 0, header_size + folder_size, 0, 3, 1, 1, len(files), 0, 0x1234, 0)
    folder = struct.pack("<IHH", data_start, len(blocks), 1)
    return header + folder + entries + body


def stub():
    """A console exe that carries a file version, built with mcs."""
    folder = tempfile.mkdtemp()
    source = os.path.join(folder, "Stub.cs")
    with open(source, "w") as f:
        f.write('[assembly: System.Reflection.AssemblyFileVersion("1.0.0.0")]\n'
                'class Stub { static void Main() { System.Console.WriteLine("Sample bundle stub."); } }\n')
    subprocess.run(["mcs", "-out:" + os.path.join(folder, "Stub.exe"), source], check=True)
    with open(os.path.join(folder, "Stub.exe"), "rb") as f:
        return bytearray(f.read())


def add_burn_section(pe, container_sizes):
    pe_offset = struct.unpack_from("<I", pe, 0x3C)[0]
    sections = struct.unpack_from("<H", pe, pe_offset + 6)[0]
    optional_size = struct.unpack_from("<H", pe, pe_offset + 20)[0]
    optional = pe_offset + 24
    section_alignment, file_alignment = struct.unpack_from("<II", pe, optional + 32)
    table = optional + optional_size
    last = table + 40 * (sections - 1)
    virtual_size, virtual_address = struct.unpack_from("<II", pe, last + 8)
    align = lambda value, to: (value + to - 1) // to * to
    raw_offset = align(len(pe), file_alignment)
    raw_size = align(44 + 4 * len(container_sizes), file_alignment)
    stub_size = raw_offset + raw_size
    section = struct.pack("<II16sIIIIII", 0x00F14300, 2, uuid.uuid4().bytes_le, stub_size, 0, 0, 0, 1, len(container_sizes))
    section += b"".join(struct.pack("<I", size) for size in container_sizes)
    new_address = align(virtual_address + virtual_size, section_alignment)
    struct.pack_into("<8sIIIIIIHHI", pe, table + 40 * sections, b".wixburn", len(section), new_address,
                     raw_size, raw_offset, 0, 0, 0, 0, 0x40000040)
    struct.pack_into("<H", pe, pe_offset + 6, sections + 1)
    struct.pack_into("<I", pe, optional + 56, align(new_address + len(section), section_alignment))
    pe += bytes(raw_offset - len(pe)) + section + bytes(raw_size - len(section))
    return pe


def main():
    make_payloads()
    ns = "http://schemas.microsoft.com/wix/2008/Burn"
    ux_payload = b"Stand-in UX payload.\n"
    manifest = ('<?xml version="1.0" encoding="utf-8"?>\n<BurnManifest xmlns="%s">\n'
                '  <UX><Payload Id="ux" FilePath="ux.txt" SourcePath="u0" /></UX>\n' % ns)
    attached = []
    for index, name in enumerate(PAYLOADS):
        manifest += ('  <Payload Id="%s" FilePath="%s" Packaging="embedded" SourcePath="a%d" Container="WixAttachedContainer" />\n'
                     % (name, name, index))
        with open(os.path.join(HERE, "..", "payloads", name), "rb") as f:
            attached.append(("a%d" % index, f.read()))
    manifest += "</BurnManifest>\n"
    ux = cabinet([("0", manifest.encode()), ("u0", ux_payload)])
    attached_cab = cabinet(attached)
    bundle = add_burn_section(stub(), [len(ux), len(attached_cab)]) + ux + attached_cab
    with open(os.path.join(HERE, "Setup.exe"), "wb") as f:
        f.write(bundle)


if __name__ == "__main__":
    main()
