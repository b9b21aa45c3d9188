# Adds up the xunit XML and TRX results in a folder and prints "N passed, N failed".
import glob, os, re, sys
passed = failed = skipped = 0
folder = sys.argv[1]
for f in glob.glob(os.path.join(folder, "*.xml")):
    for m in re.finditer(r'<assembly [^>]*', open(f, encoding="utf-8").read()):
        a = dict(re.findall(r'(\w+)="([^"]*)"', m.group(0)))
        passed += int(a.get("passed", 0)); failed += int(a.get("failed", 0)) + int(a.get("errors", 0)); skipped += int(a.get("skipped", 0))
for f in glob.glob(os.path.join(folder, "*.trx")):
    m = re.search(r'<Counters [^>]*', open(f, encoding="utf-8").read())
    if m:
        a = dict(re.findall(r'(\w+)="([^"]*)"', m.group(0)))
        passed += int(a.get("passed", 0)); failed += int(a.get("failed", 0)) + int(a.get("error", 0)) + int(a.get("timeout", 0)); skipped += int(a.get("notExecuted", 0))
print(f"{passed} passed, {failed} failed" + (f", {skipped} skipped" if skipped else ""))
sys.exit(1 if failed or passed == 0 else 0)
