import sys
import time

print("Hello from Python", sys.version.split()[0])
print("Each line you type comes back; end the input to stop.")
while True:
    line = sys.stdin.readline()
    if line:
        print("echo:", line.rstrip("\n"))
    else:
        time.sleep(0.05)
