#!/usr/bin/env python3
"""Stand-in for the Crystal Launcher download server, which can't be had here.

On start it builds, in a folder of its own, a runtime archive holding bin/javaw.exe (stubs/javaw.cs,
compiled with mcs), a launcher file and the runtimes list (runtimes.xml), then serves that folder
on 127.0.0.1. Usage: python3 stubs/server.py [PORT] (default 8765)."""
import hashlib, http.server, os, subprocess, sys, tempfile, zipfile

port = int(sys.argv[1]) if len(sys.argv) > 1 else 8765
root = tempfile.mkdtemp(prefix='crystal-server-')
here = os.path.dirname(os.path.abspath(__file__))

def md5(name):
    with open(os.path.join(root, name), 'rb') as f:
        return hashlib.md5(f.read()).hexdigest()

javaw = os.path.join(root, 'javaw.exe')
subprocess.run(['mcs', '-out:' + javaw, os.path.join(here, 'javaw.cs')], check=True)
with zipfile.ZipFile(os.path.join(root, 'runtime.zip'), 'w') as z:
    z.write(javaw, 'bin/javaw.exe')
with open(os.path.join(root, 'CrystalLauncher.jar'), 'wb') as f:
    f.write(b'Crystal Launcher stand-in launcher file\n')

mirror = 'http://127.0.0.1:%d/#filename#' % port
runtime = '''
    <runtime>
      <name>%s</name><version>%s</version><def>%s</def>
      <downloadMirrors><mirror>%s</mirror></downloadMirrors>
      <download>
        <file><arch>64</arch><file>runtime.zip</file><md5>%s</md5></file>
        <file><arch>32</arch><file>runtime.zip</file><md5>%s</md5></file>
      </download>
    </runtime>'''
archive_md5 = md5('runtime.zip')
runtimes = ''.join(runtime % (name, version, default, mirror, archive_md5, archive_md5)
                   for name, version, default in (('stable', '1.8.0_202', 'true'), ('beta', '17.0.2', 'false')))
with open(os.path.join(root, 'runtimes.xml'), 'w') as f:
    f.write('''<?xml version="1.0" encoding="UTF-8"?>
<winWrapper>
  <executable>
    <md5>%s</md5>
    <downloadUrl>http://127.0.0.1:%d/CrystalLauncher.jar</downloadUrl>
  </executable>
  <runtimes>%s
  </runtimes>
</winWrapper>
''' % (md5('CrystalLauncher.jar'), port, runtimes))

print('serving %s on http://127.0.0.1:%d/runtimes.xml' % (root, port), flush=True)
handler = lambda *a: http.server.SimpleHTTPRequestHandler(*a, directory=root)
http.server.ThreadingHTTPServer(('127.0.0.1', port), handler).serve_forever()
